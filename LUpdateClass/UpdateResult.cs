/*
 * Outcome of an update check or run: result code, user message and package version.
 */
namespace LUpdateClass
{
    public class UpdateResult
    {
        public Result _Result { get; set; }
        public string Mesaj { get; set; }
        public string FileVersion { get; set; }
    }
}
