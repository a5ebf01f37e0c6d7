/*
 * Reads the whole file in the constructor and passes the text to the base parser, so both I/O and
 * format errors surface there; the FileInfo is just kept.
 */
using System.IO;

namespace Keysight.Ccl.Licensing.Api.Device.Internal.FlexFileScanner
   {
   /// <summary>
   /// A licence file on disk.
   /// </summary>
   internal sealed class FlexFile : FlexFileContents
      {
      private FileInfo _fileInfo;

      public FlexFile(FileInfo fileInfo)
         : base(File.ReadAllText(fileInfo.FullName))
         {
         _fileInfo = fileInfo;
         }

      public FileInfo FileInfo
         {
         get { return _fileInfo; }
         }
      }
   }
