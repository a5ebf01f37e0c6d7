using System;
using System.Collections.Generic;
using System.Text;

namespace Keysight.Ccl.Licensing.Api.Device.Internal.FlexFileScanner
   {
   /// <summary>
   /// A licence file's text, parsed all at once so malformed text throws
   /// <see cref="FormatException"/> here.
   /// </summary>
   internal class FlexFileContents
      {
      private List<FlexFileFeatureDefinitionLine> _featureDefinitions = new List<FlexFileFeatureDefinitionLine>();

      public FlexFileContents(String text)
         {
         if (text == null)
            {
            throw new ArgumentNullException("text");
            }

         String[] s_Lines = text.Split('\n');

         for (Int32 s_Index = 0; s_Index < s_Lines.Length; )
            {
            Int32 s_LineNumber = s_Index + 1;
            String s_Line      = s_Lines[s_Index++].TrimEnd();

            // A trailing backslash carries the line on into the next one.
            while (s_Line.EndsWith("\\") && s_Index < s_Lines.Length)
               {
               s_Line = s_Line.Substring(0, s_Line.Length - 1) + " " + s_Lines[s_Index++].TrimEnd();
               }

            List<String> s_Words = SplitWords(s_Line, s_LineNumber);

            // Blank lines, comments and keywords other than FEATURE and INCREMENT are skipped.
            if (s_Words.Count == 0
                || (!String.Equals(s_Words[0], "FEATURE", StringComparison.OrdinalIgnoreCase)
                    && !String.Equals(s_Words[0], "INCREMENT", StringComparison.OrdinalIgnoreCase)))
               {
               continue;
               }

            _featureDefinitions.Add(new FlexFileFeatureDefinitionLine(s_Words, s_LineNumber));
            }
         }

      public IList<FlexFileFeatureDefinitionLine> FeatureDefinitions
         {
         get { return _featureDefinitions; }
         }

      /// <summary>
      /// Splits at white space outside double quotes and drops the quotes; a comment line has no
      /// words.
      /// </summary>
      private static List<String> SplitWords(String line, Int32 lineNumber)
         {
         List<String> s_Words  = new List<String>();
         StringBuilder s_Word  = null;
         Boolean s_InQuotes    = false;

         if (line.TrimStart().StartsWith("#"))
            {
            return s_Words;
            }

         foreach (Char s_Char in line)
            {
            if (s_Char == '"')
               {
               s_InQuotes = !s_InQuotes;
               s_Word     = s_Word ?? new StringBuilder();
               }
            else if (Char.IsWhiteSpace(s_Char) && !s_InQuotes)
               {
               if (s_Word != null)
                  {
                  s_Words.Add(s_Word.ToString());
                  s_Word = null;
                  }
               }
            else
               {
               s_Word = (s_Word ?? new StringBuilder()).Append(s_Char);
               }
            }

         if (s_InQuotes)
            {
            throw new FormatException(String.Format("Line {0}: unclosed quote.", lineNumber));
            }

         if (s_Word != null)
            {
            s_Words.Add(s_Word.ToString());
            }

         return s_Words;
         }
      }
   }
