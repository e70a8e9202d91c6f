/*
 * Holds a single FilePath string, which stays null until it is assigned.
 */
namespace Application.DTOs
{
    public class FileSettings
    {
        public string FilePath { get; set; }
    }
}
