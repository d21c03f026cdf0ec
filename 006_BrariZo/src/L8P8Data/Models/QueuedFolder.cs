/*
 * A queued import row for a folder; it adds nothing to QueuedItem.
 */
namespace L8P8Data.Models;

public class QueuedFolder : QueuedItem
{
}
