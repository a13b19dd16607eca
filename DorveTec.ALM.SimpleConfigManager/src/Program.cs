/*
 * Command-line entry point that takes the input, output and settings paths as its first three
 * arguments, checks them, and passes them to ConfigManager.Execute. A failed check prints its
 * message and throws, so no file is read or written.
 */
using System;
using System.IO;


namespace DorveTec.ALM.SimpleConfigManager
{
	public class Program
	{
		//Takes 3 Parameters - File to Process, Output, Settings file paths
		static void Main(string[] args)
		{
			Console.WriteLine("Executing DorveTec.ALM.SimpleConfigManager");
			// A missing argument becomes null and is reported by the checks below, and any
			// arguments after the third are ignored.
			var inputFile = args.Length > 0 ? args[0] : null;
			var outputFile = args.Length > 1 ? args[1] : null;
			var settingsFile = args.Length > 2 ? args[2] : null;

			if(String.IsNullOrEmpty(inputFile))
			{
				ThrowError("The input file is not supplied");
			}
			if(String.IsNullOrEmpty(outputFile))
			{
				ThrowError("The output file is not supplied");
			}
			if(String.IsNullOrEmpty(settingsFile))
			{
				ThrowError("The settings file is not supplied");
			}
			
			// The output path is not resolved here, so a relative output path is opened against
			// the current directory.
			inputFile = Path.GetFullPath(inputFile);
			settingsFile = Path.GetFullPath(settingsFile);

			Console.WriteLine(String.Format("Processing input file: {0}",inputFile));
			Console.WriteLine(String.Format("Settings file: {0}",settingsFile));

			if(!File.Exists(inputFile))
			{
				ThrowError("The input file does not exist");
			}
			if(!File.Exists(settingsFile))
			{
				ThrowError("The settings file does not exist");
			}
			
			var manager = new ConfigManager 
			{ 
				InputFile = inputFile, 
				OutputFile = outputFile, 
				SettingsFile = settingsFile 
			};

			manager.Execute();
			

		}
		
		private static void ThrowError(String message)
		{
			Console.WriteLine(message);
			// The throw ends Main here, so no later check or Execute runs after a failure.
			throw new ApplicationException(message);
		}
		
	}
}
