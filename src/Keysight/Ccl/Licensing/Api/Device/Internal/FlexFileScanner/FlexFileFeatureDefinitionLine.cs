using System;
using System.Collections.Generic;

namespace Keysight.Ccl.Licensing.Api.Device.Internal.FlexFileScanner
   {
   /// <summary>
   /// One FEATURE or INCREMENT line: the keyword, five positional words (name, vendor, version,
   /// expiry date, count), then KEY=VALUE attributes.
   /// </summary>
   internal sealed class FlexFileFeatureDefinitionLine
      {
      private Dictionary<String, String> _attributes = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);

      internal FlexFileFeatureDefinitionLine(IList<String> words, Int32 lineNumber)
         {
         for (Int32 s_Index = 1; s_Index <= 5; ++s_Index)
            {
            if (s_Index >= words.Count || words[s_Index].Contains("="))
               {
               throw new FormatException(String.Format("Line {0}: fewer than five positional words.", lineNumber));
               }
            }

         for (Int32 s_Index = 6; s_Index < words.Count; ++s_Index)
            {
            Int32 s_Equals = words[s_Index].IndexOf('=');

            if (s_Equals < 0)
               {
               throw new FormatException(String.Format("Line {0}: \"{1}\" is not KEY=VALUE.", lineNumber, words[s_Index]));
               }

            _attributes[words[s_Index].Substring(0, s_Equals)] = words[s_Index].Substring(s_Equals + 1);
            }
         }

      /// <summary>
      /// The attribute's value without quotes, or null when the line has no such key.
      /// </summary>
      public String Value(String key)
         {
         String s_Value;
         return _attributes.TryGetValue(key, out s_Value) ? s_Value : null;
         }

      internal IDictionary<String, String> Attributes
         {
         get { return _attributes; }
         }
      }
   }
