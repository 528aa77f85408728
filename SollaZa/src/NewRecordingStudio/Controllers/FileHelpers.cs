/*
 * Two separate shell helpers: one opens Explorer with a given file selected, and one asks the user
 * for an export file path through a save dialog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Windows;
using Microsoft.Win32;

namespace SollaZa.NewRecordingStudio.Controllers
{
	public static class FileHelpers
	{
		public static void ShowFileInExplorer(string path)
		{
			if (File.Exists(path))
			{
				// Does nothing when the file is missing; the full path is quoted so that a path
				// with spaces reaches /select as one argument.
				string argument = "/e, /select, \"" + Path.GetFullPath(path) + "\"";

				var info = new ProcessStartInfo
				{
					FileName = "explorer",
					Arguments = argument
				};

				Process.Start(info);
			}
		}
		
		public static string PickOutputLocation()
		{
			var stringTable = new ResourceManager ("SollaZa.View.StringTable", 
				System.Reflection.Assembly.GetExecutingAssembly());

			var dlg = new SaveFileDialog
			{
				AddExtension = true,
				InitialDirectory = Environment.GetFolderPath (Environment.SpecialFolder.Personal),
				Filter = stringTable.GetString ("exportFileFilter"),
				FilterIndex = 1
			};
			
			// Null means the user cancelled the dialog.
			return dlg.ShowDialog() == true ? dlg.FileName : null;
		}
	}
}
