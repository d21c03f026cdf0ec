/*
 * Marker command type for closing a notification; it adds no members to ICommand.
 */
using System.Windows.Input;

namespace AlvoNor.Interfaces;

internal interface ICloseNotificationCommand : ICommand
{
}
