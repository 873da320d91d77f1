/*
 * Reads and writes the app's local text files as whole strings. Each call picks the folder again:
 * APP_DATA when it is set and not empty, else the personal folder. The assembly attribute
 * registers the class with DependencyService.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Dependency(typeof(MitaTo.SaveAndLoad))]
namespace MitaTo
{
    /// <summary>
    /// Keeps the local files in the APP_DATA folder, else in the user's personal folder.
    /// </summary>
    public class SaveAndLoad : ISaveAndLoad
    {
        static string Cartella()
        {
            string folder = Environment.GetEnvironmentVariable("APP_DATA");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            // The folder is created if missing, so a first save into a new APP_DATA folder works.
            Directory.CreateDirectory(folder);
            return folder;
        }

        public bool FileExists(string filename)
        {
            return File.Exists(Path.Combine(Cartella(), filename));
        }

        public async Task<string> LoadTextAsync(string filename)
        {
            using (StreamReader reader = File.OpenText(Path.Combine(Cartella(), filename)))
            {
                return await reader.ReadToEndAsync();
            }
        }

        public async Task SaveTextAsync(string filename, string text)
        {
            // CreateText replaces any earlier content of the file.
            using (StreamWriter writer = File.CreateText(Path.Combine(Cartella(), filename)))
            {
                await writer.WriteAsync(text);
            }
        }
    }
}
