/*
 * Holds a settable Session, with one load method and blocking and asynchronous save methods.
 */
using System.Threading.Tasks;

namespace BrariZo.Services;

public interface ISessionService
{
    Models.Session Session { get; set; }
    void LoadSession();
    Task SaveSessionAsync();
    void SaveSession();
}
