/*
 * Tracks a background task for data binding, with a name, a percent done, a failure flag and child
 * tasks. Setters raise change notices through ModelBase.
 */
using System.Collections.ObjectModel;

namespace Domain.Models
{
    public class BackgroundProcessModel : ModelBase
    {
        public string Name { get; set; }

        private byte _percentDone;
        public byte PercentDone
        {
            get => _percentDone;
            set
            {
                _percentDone = value;
                OnPropertyChanged("PercentDone");
                // IsCompleted depends on PercentDone, so listeners are also told that it may have
                // changed.
                OnPropertyChanged("IsCompleted");
            }
        }

        /// <summary>
        /// A task with no children is complete at exactly 100, because All returns true for an
        /// empty list.
        /// </summary>
        public bool IsCompleted => PercentDone == 100 && Subprocesses.All(sp => sp.IsCompleted);

        private bool _isFailed;
        public bool IsFailed
        {
            get => _isFailed;
            set
            {
                _isFailed = value;
                OnPropertyChanged("IsFailed");
            }
        }

        public ObservableCollection<BackgroundProcessModel> Subprocesses { get; set; } = new();
    }
}
