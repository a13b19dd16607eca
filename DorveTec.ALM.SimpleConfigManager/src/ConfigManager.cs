/*
 * Builds an output file from a template by reading the input file, replacing named tokens with
 * values from an XML settings file, replacing machine-name tokens, and writing the result. Execute
 * runs these four steps in that order and passes each step's string to the next, so the three path
 * properties must be set before it is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace DorveTec.ALM.SimpleConfigManager
{
    public class ConfigManager
    {
		string _content;
		public String InputFile { get; set; }
		public String OutputFile { get; set; }
		public String SettingsFile { get; set; }

		public void Execute()
		{
			_content = GetInputFileContent();
			_content = ManipulateContent(_content);
			// Runs after the settings pass, so a setting value that contains "$(MachineName)" is
			// resolved as well.
			_content = ReplaceConstants(_content);
			ReplaceFileContent(_content);
		}

		public String ReplaceConstants(string content)
		{
			// Both tokens become the same machine name, and the result is also kept in _content.
			_content = content.Replace("$(MachineName)", System.Environment.MachineName);
			_content = _content.Replace("@@LocalMachineName@@", System.Environment.MachineName);
			return _content;
		}

		public String GetInputFileContent()
		{
			using(var fs = new FileStream(InputFile, FileMode.Open, FileAccess.Read))
			{
				var sr = new StreamReader(fs);
				return sr.ReadToEnd();
			}
		}

		public String ManipulateContent(string content)
		{
			XElement settings;
			var readerSettings = new XmlReaderSettings
			{
				DtdProcessing = DtdProcessing.Parse,
				XmlResolver = null,
				IgnoreWhitespace = true
			};
			using(var reader = XmlReader.Create(SettingsFile, readerSettings))
			{
				settings = XElement.Load(reader);
			}
			// Descendants include nested elements; one without a "name" attribute is skipped.
			foreach(var node in settings.Descendants())
			{
				var encodeOutput  = false;
				// The name attribute's value is the literal text to search for. For example,
				// name="@@Db@@" with the value "x" turns every "@@Db@@" into "x".
				var attr = node.Attributes("name").FirstOrDefault();
				if(attr == null)
				{
					continue;
				}
				var valueToInsert = node.Value;
				var encodingAttr = node.Attributes("htmlEncodeOutput").FirstOrDefault();
				if(encodingAttr != null)
				{
					// "true" or "false" is accepted in any case, and any other text leaves
					// encodeOutput false.
					Boolean.TryParse(encodingAttr.Value, out encodeOutput);
				}
				if(valueToInsert.StartsWith("<![CDATA["))
				{
					// Nine characters is the length of the "<![CDATA[" prefix; the trailing "]]>"
					// is stripped only when that prefix was present.
					valueToInsert = valueToInsert.Remove(0,9);
					if(valueToInsert.EndsWith("]]>"))
				    {
						valueToInsert = valueToInsert.Remove(valueToInsert.Length-3,3);
					}
				}
				if(encodeOutput)
				{
					// Encoding happens after the CDATA markers are removed, so "a<b" is written as
					// "a&lt;b".
					valueToInsert = System.Web.HttpUtility.HtmlEncode(valueToInsert);
				}
				
				// Settings are applied in document order, each to the text left by the ones before
				// it.
				content = content.Replace(attr.Value, valueToInsert);
			}
			
			return content;
		}
		
		public void ReplaceFileContent(String content)
		{
			// FileMode.Create empties an output file that already exists.
			using(var fs = new FileStream(OutputFile, FileMode.Create, FileAccess.Write))
			{
				var sw = new StreamWriter(fs);
				sw.Write(content);
				sw.Flush();
				fs.Flush();
			}
		}
		
		
	}
}
