/*
 * Combinable lock reasons, for example BackupProcess | UploadProcess gives 6.
 */
using System;
using AlvoNor.Helpers;

namespace AlvoNor.ViewModels.ModalViewModels;
[Flags]
enum ForceLockCase: byte
{
    FileEdit = 1, 
    BackupProcess = 2, 
    UploadProcess =4 
}
