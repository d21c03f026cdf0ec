/*
 * Gives a System.Drawing Bitmap icon for a file, by full path or by file name.
 */
using System.Drawing;
using AlvoNor.Models;
using AlvoNor.ViewModels;
using BrariZo.Models;

namespace AlvoNor.Stores;

internal interface IIconStore
{
    Bitmap GetFilePathAssociatedIcon(string filePath);
    Bitmap GetFileAssociatedIcon(string fileName);
}
