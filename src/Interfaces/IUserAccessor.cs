/*
 * Exposes a single method that returns a username as a string.
 */
namespace Application.Interfaces
{
    public interface IUserAccessor
    {
        string GetUsername();
    }
}
