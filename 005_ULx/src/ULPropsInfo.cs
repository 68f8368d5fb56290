/*
 * Locates an install directory through the local-machine registry, reads a colon-separated
 * properties text file from it into public static string fields, and opens a web address built
 * from one of those fields. ReadULPropsFile must run before GoToTracerDAQProURL, because the URL
 * method does nothing until the website field has been filled.
 */
using System;
using System.IO;

namespace ULx
{
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   public static class ULPropsInfo
   {
      public static string companyName;
      public static string phoneNumber;
      public static string faxNumber;
      public static string address1;
      public static string address2;
      public static string email;
      public static string website;

      /// <summary>
      /// Returns the RootDir value of the registry key, or an empty string when the key is absent,
      /// since rootDir keeps its initial empty string, or when the value is absent, since
      /// Convert.ToString of a null object gives an empty string.
      /// </summary>
      public static string GetInstallPath()
      {
         string keyString = @"Software\Universal Library";

         // A pointer size of 8 means a 64-bit process, which reads the key under the Wow6432Node
         // branch.
         if (System.IntPtr.Size == 8)
         {
            keyString = @"Software\Wow6432Node\Universal Library";
         }

         Microsoft.Win32.RegistryKey installPath = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyString);
         object rootDir = "";
         if (installPath != null)
            rootDir = installPath.GetValue("RootDir");

         return Convert.ToString(rootDir);
      }

      public static void ReadULPropsFile()
      {
         string line;
         string iPath = GetInstallPath();
         // The file name is appended with no separator, so the path resolves only when the stored
         // directory ends in one.
         string file = iPath + "ULProps.txt";

         try
         {
            TextReader reader = new StreamReader(file);
            while ((line = reader.ReadLine()) != null)
            {
               // The value is everything after the first colon; a line with no colon gives index 0
               // and keeps the whole line.
               int index = line.IndexOf(':') + 1;
               // Keys are matched anywhere in the line, lines with no known key are skipped, and a
               // key that repeats overwrites the earlier value.
               if (line.Contains("company:"))
               {
                  companyName = line.Substring(index);
                  continue;
               }
               else if (line.Contains("phone1:"))
               {
                  phoneNumber = line.Substring(index);
                  continue;
               }
               else  if (line.Contains("fax:"))
               {
                  faxNumber = line.Substring(index);
                  continue;
               }
               else if (line.Contains("address1:"))
               {
                  address1 = line.Substring(index);
                  continue;
               }
               else if (line.Contains("address2:"))
               {
                  address2 = line.Substring(index);
                  continue;
               }
               else if (line.Contains("email:"))
               {
                  email = line.Substring(index);
                  continue;
               }
               else if (line.Contains("website:"))
               {
                  website = line.Substring(index);
                  continue;
               }
            }
            reader.Close();
         }
         catch (Exception)
         {
            // Any failure, whether opening or reading, is rethrown as a plain Exception naming the
            // file, and the original exception is not attached.
            string msg = string.Format("Unable to open the following Universal Library file;\n" +
               "{0}\n\nPlease make sure that the Universal Library is " + 
               "properly installed.", file);
            throw new Exception(msg);
         }
      }

      public static void GoToTracerDAQProURL()
      {
         // The fixed path is appended to the website value, and Process.Start opens the result
         // with the shell's handler.
         if (website != null && website != String.Empty)
         {
            string url = website + "/TracerDAQPro";
            System.Diagnostics.Process.Start(url);
         }
      }
   }
}
