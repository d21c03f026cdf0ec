using AlvoNor.Interfaces;
using BrariZo.Models;
using BrariZo.Services;

namespace AlvoNor.Commands
{

	/// <summary>Close a notification</summary>
	internal class CloseNotificationCommand : CommandBase, ICloseNotificationCommand
	{

		#region -- Private fields --------------------------------------------

		/// <summary>Notification service</summary>
		private INotificationService _notificationService;

		#endregion

		#region -- Constructors ----------------------------------------------

		/// <summary>Notification Close Command</summary>
		/// <param name="notificationService">Notification service</param>
		public CloseNotificationCommand(INotificationService notificationService)
		{
			_notificationService = notificationService;
		}

		#endregion

		#region -- Public Methods --------------------------------------------

		/// <summary>
		/// Runs the Notification close command
		/// </summary>
		/// <param name="parameter">Notification that is to be closed.</param>
		public override void Execute(object parameter)
		{
			// The parameter is cast directly, so any type other than NotificationModel throws
			// InvalidCastException, and a null parameter passes the cast and reaches
			// RemoveNotification as null.
			_notificationService.RemoveNotification((NotificationModel)parameter);
		}

		#endregion

	}
}
