/*
 * Combinable logout reasons; all three set together give 7.
 */
using System;

namespace AlvoNor.ViewModels.ModalViewModels;
[Flags]
enum ForceLogoutCase:byte
{
    FileEdit = 1, 
    BackupProcess = 2, 
    UploadProcess =4 
}
