// Stand-in for CommunityToolkit.Maui.Storage, which no registry here serves. It stands in for the
// host's save dialog: the stream is written to a folder (TARANTULA_DOWNLOADS, else the user's
// Downloads folder) and the file's path is returned.
namespace CommunityToolkit.Maui.Storage
{
    public interface IFileSaver
    {
        Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
    }

    public record FileSaverResult(string FilePath, Exception Exception)
    {
        public bool IsSuccessful => Exception is null;
    }

    public class FileSaver : IFileSaver
    {
        public static IFileSaver Default { get; } = new FileSaver();

        public async Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
        {
            try
            {
                var folder = Environment.GetEnvironmentVariable("TARANTULA_DOWNLOADS")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                Directory.CreateDirectory(folder);
                var path = Path.Combine(folder, Path.GetFileName(fileName));
                await using var file = File.Create(path);
                await stream.CopyToAsync(file, cancellationToken);
                return new FileSaverResult(path, null);
            }
            catch (Exception ex)
            {
                return new FileSaverResult(null, ex);
            }
        }
    }
}
