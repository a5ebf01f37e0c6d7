/*
 * Combines a feature line's own attributes with the KEY=VALUE pairs packed in its VENDOR_STRING.
 * Two questions are answered from that combined set: whether a DI key is present, and whether DT
 * equals "1". Each question rebuilds the combined dictionary from scratch.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Keysight.Ccl.Licensing.Api.Device.Internal.FlexFileScanner;

namespace Keysight.Ccl.Licensing.Api.Device.Internal.Extensions
   {
   internal static class FlexFileFeatureDefinitionLineExtensions
      {
      /// <summary>
      /// The line's attributes together with the KEY=VALUE pairs, separated by ';', in its
      /// VENDOR_STRING; a pair there wins over the line's own attribute. An absent key reads as null.
      /// </summary>
      public static StringDictionary GetMergedAttributes(this FlexFileFeatureDefinitionLine featureDefinition)
         {
         // StringDictionary stores keys in lower case, so "di" and "DI" name the same entry here.
         StringDictionary s_Merged = new StringDictionary();

         foreach (KeyValuePair<String, String> s_Attribute in featureDefinition.Attributes)
            {
            s_Merged[s_Attribute.Key] = s_Attribute.Value;
            }

         String s_VendorString = featureDefinition.Value("VENDOR_STRING") ?? String.Empty;

         foreach (String s_Pair in s_VendorString.Split(';'))
            {
            Int32 s_Equals = s_Pair.IndexOf('=');

            // A piece with no '=' or starting with '=' is skipped; the split is at the first '=',
            // so "DI=0;DV=a=b" gives DI="0" and DV="a=b".
            if (s_Equals > 0)
               {
               s_Merged[s_Pair.Substring(0, s_Equals).Trim()] = s_Pair.Substring(s_Equals + 1).Trim();
               }
            }

         return s_Merged;
         }

      public static Boolean IsDevice(this FlexFileFeatureDefinitionLine featureDefinition)
         {
         // True even for an empty value, since "DI=" still adds the key.
         return featureDefinition.GetMergedAttributes().ContainsKey("DI");
         }

      public static Boolean IsTransportable(this FlexFileFeatureDefinitionLine featureDefinition)
         {
         // The indexer yields null for an absent DT, which compares false.
         return featureDefinition.GetMergedAttributes()["DT"] == "1";
         }
      }
   }
