/*
 * Combinable close reasons, for example FileEdit | UploadProcess gives 5.
 */
using System;

namespace AlvoNor.ViewModels.ModalViewModels;
[Flags]
enum CloseAppCase : byte
{
    FileEdit = 1, 
    BackupProcess = 2, 
    UploadProcess =4 
}
