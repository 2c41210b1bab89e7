/*
 * Stores a few string settings as XML in the file named by Program.SettingsFile, laid out as
 * Settings, then a section element, then a parameter element. Each getter reloads the file and
 * reads one element's text. Each setter reloads the file, creates any missing elements, writes the
 * value and saves the whole document. Nothing is cached, so every access is a full load. Reads
 * turn any failure into an empty string, while writes report failures through Log and a message
 * box.
 */
using System;
using System.IO;
using System.Xml;

namespace FenlaVio.ProjectCost.UserImport
   {
   static internal class ApplicationSettings
      {
      /// <summary>
      /// These section and parameter constants are used directly as element names, so renaming one
      /// changes the file layout and existing files lose that value.
      /// </summary>
      const string SectionSQL = "Sql";
      const string ParameterServer = "Server";
      const string ParameterLoginId = "LoginId";
      const string ParameterPassword = "Password";
      const string ParameterDatabase = "Database";

      const string SectionImport = "Import";
      const string ParameterCreateUserApp = "CreateUserApp";
      const string ParameterImportPathname = "Pathname";

      const string SectionWindows = "Windows";
    
      internal static string SqlServer
         {
         get { return Get(SectionSQL, ParameterServer); }
         set { Save(SectionSQL, ParameterServer, value); }
         }
      internal static string SqlLoginId
         {
         get { return Get(SectionSQL, ParameterLoginId); }
         set { Save(SectionSQL, ParameterLoginId, value); }
         }
      internal static string CreateUserApp
         {
         get { return Get(SectionImport, ParameterCreateUserApp); }
         set { Save(SectionImport, ParameterCreateUserApp, value); }
         }
      internal static string ImportPathname
         {
         get { return Get(SectionImport, ParameterImportPathname); }
         set { Save(SectionImport, ParameterImportPathname, value); }
         }

      /// <summary>
      /// Reads the text of the section child and then its parameter child under the root element. A
      /// missing file, unparsable XML, or an absent section or parameter all yield string.Empty, so
      /// callers cannot tell "absent" from "empty".
      /// </summary>
      static string Get(string section, string parameter)
         {
         XmlNode sectionNode = null;

         try
            {
            XmlDocument document = new XmlDocument();
            document.Load(Program.SettingsFile);
                        
            // The root element's name is not checked here, whereas Save looks for "Settings"
            // explicitly.
            sectionNode = document.DocumentElement.SelectSingleNode(section);
            if (sectionNode != null)
               {
               XmlNode parameterNode = sectionNode.SelectSingleNode(parameter);
               if (parameterNode != null)
                  return parameterNode.InnerText;
               else
                  return string.Empty;
               }
            else
               return string.Empty;
            }
         catch 
            {
            return string.Empty;
            }
         }

      /// <summary>
      /// Ensures the path Settings/section/parameter exists, sets its text and rewrites the file.
      /// Sibling sections and parameters already in the file are kept.
      /// </summary>
      static void Save(string section, string parameter, string value)
         {
         try
            {
            bool newFile = false;
            XmlDocument document = new XmlDocument();
            // Only FileNotFoundException starts a fresh document. Other load failures, such as
            // malformed XML or a missing directory, reach the outer catch and nothing is written.
            try
               {
               document.Load(Program.SettingsFile);
               }
            catch (FileNotFoundException)
               {
               newFile = true;
               }

            if (newFile)
               {
               // A new file starts with an XML declaration, added as a processing instruction.
               document = new XmlDocument();
               XmlNode node = document.CreateProcessingInstruction("xml", "version='1.0'");
               document.AppendChild(node);
               }

            XmlNode settingsElement = document.SelectSingleNode("Settings");
            // If an existing file has a root with another name, appending a second root makes
            // XmlDocument throw, and the value is not saved.
            if (settingsElement == null)
               {
               settingsElement = document.CreateNode("element", "Settings", string.Empty);
               document.AppendChild(settingsElement);
               }

            XmlNode sectionElement = settingsElement.SelectSingleNode(section);
            if (sectionElement == null)
               {
               sectionElement = document.CreateNode("element", section, String.Empty);
               settingsElement.AppendChild(sectionElement);
               }

            XmlNode parameterElement = sectionElement.SelectSingleNode(parameter);
            if (parameterElement == null)
               {
               parameterElement = document.CreateNode("element", parameter, String.Empty);
               sectionElement.AppendChild(parameterElement);
               }
            parameterElement.InnerText = value;

            document.Save(Program.SettingsFile);
            }
         catch (Exception exception)
            {
            // The setter returns normally after a failure, so callers cannot detect it.
            Log.Write("Load settings error: " + exception.Message);
            System.Windows.MessageBox.Show("Error: " + exception.Message);
            }
         }
      }
   }
