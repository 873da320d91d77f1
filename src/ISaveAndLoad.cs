using System.Threading.Tasks;

namespace MitaTo
{
    /// <summary>
    /// The app's local text files, by file name.
    /// </summary>
    public interface ISaveAndLoad
    {
        bool FileExists(string filename);
        Task<string> LoadTextAsync(string filename);
        Task SaveTextAsync(string filename, string text);
    }
}
