/*
 * Single-method service that supplies the export path.
 */
namespace BrariZo.Services
{
    public interface IHelperService
    {
        string GetExportPath();
    }
}
