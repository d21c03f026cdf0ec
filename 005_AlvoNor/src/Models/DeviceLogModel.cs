/*
 * Holds a device's Id, MaxPduSize and Logged time as bindable properties; each setter raises
 * OnPropertyChanged from ModelBase only when the new value differs from the stored one, so
 * rebinding the same value stays silent.
 */
using Domain.Models;

namespace AlvoNor.Models;

internal sealed class DeviceLogModel : ModelBase
{
    private string _id;

    private ushort _maxPduSize;

    private DateTime _logged;

    public string Id
    {
        get => _id;
        set
        {
            if (_id != value)
            {
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }
    }

    public ushort MaxPduSize
    {
        get => _maxPduSize;
        set
        {
            if (_maxPduSize != value)
            {
                _maxPduSize = value;
                OnPropertyChanged(nameof(MaxPduSize));
            }
        }
    }

    public DateTime Logged
    {
        get => _logged;
        set
        {
            if (_logged != value)
            {
                _logged = value;
                OnPropertyChanged(nameof(Logged));
            }
        }
    }

    /// <summary>
    /// Assigns the backing fields directly, so construction raises no change notifications.
    /// </summary>
    public DeviceLogModel(string id, ushort maxPduSize, DateTime logged)
    {
        _id = id;
        _maxPduSize = maxPduSize;
        _logged = logged;
    }
}
