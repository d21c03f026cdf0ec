/*
 * Runs a Windows Bluetooth LE GATT peripheral that hands queued BleRequest items to a connected
 * app one at a time. InitializeAsync builds a service with three read/notify text characteristics
 * and one readable, writable boolean characteristic. EnqueueRequestAsync or InitialDequeue feed
 * the queue into DequeueRequestAsync, which makes an item active, pushes its fields as
 * notifications and then waits up to 30 seconds. That wait ends either when a client writes true
 * to the processed characteristic, which moves on to the next item, or when the delay expires and
 * RequestTimeout fires before the next item is taken. When the queue runs empty the server stops
 * advertising and clears its state; all of this state is static, and nothing is dequeued until
 * InitializeAsync has succeeded.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using BrariZo.Models;
using Windows.Storage.Streams;

namespace AlvoNor.Bluetooth
{
    internal static class GattServer
    {
        /// <summary>
        /// The service and four characteristic identifiers; the private Guid fields below parse
        /// these once when the class is first used.
        /// </summary>
        internal const string SERVICE_UUID = "ced261b7-f120-41c8-9a92-a41de69cf2a0";

        internal const string DEVICE_CHARACTERISTIC_UUID = "ced261b7-f120-41c8-9a92-a41de69cf2a1";

        internal const string TRANSACTION_CHARACTERISTIC_UUID = "ced261b7-f120-41c8-9a92-a41de69cf2a2";

        internal const string SIGNATURE_CHARACTERISTIC_UUID = "ced261b7-f120-41c8-9a92-a41de69cf2a3";

        internal const string PROCESSED_CHARACTERISTIC_UUID = "ced261b7-f120-41c8-9a92-a41de69cf2a9";

        private static readonly Guid _serviceUUID = Guid.Parse(SERVICE_UUID);

        private static readonly Guid _deviceUUID = Guid.Parse(DEVICE_CHARACTERISTIC_UUID);

        private static readonly Guid _transactionUUID = Guid.Parse(TRANSACTION_CHARACTERISTIC_UUID);

        private static readonly Guid _signatureUUID = Guid.Parse(SIGNATURE_CHARACTERISTIC_UUID);

        private static readonly Guid _processedUUID = Guid.Parse(PROCESSED_CHARACTERISTIC_UUID);

        /// <summary>
        /// Start only calls StartAdvertising while this is false, and Stop, Dispose and the Aborted
        /// or Stopped advertisement statuses set it back to false.
        /// </summary>
        public static bool Running { get; private set; } = false;

        /// <summary>
        /// Error is null when Success is true; otherwise it holds a readable reason for the first
        /// failed check.
        /// </summary>
        internal readonly record struct SupportResult(bool Success, string Error);

        /// <summary>
        /// Items are served in FIFO order, one per DequeueRequestAsync step; Stop empties it, while
        /// Dispose leaves it as it is.
        /// </summary>
        public static readonly Queue<BleRequest> RequestQueue = [];
        /// <summary>
        /// Thirty seconds per active request before RequestTimeout fires and the next queued item
        /// is taken.
        /// </summary>
        private const int REQUEST_TIMEOUT_MS = 30000;

        /// <summary>
        /// Source for the one pending 30-second wait, or null when none is pending; cancelling it
        /// makes ContinueDequeueAfterDelay return without raising RequestTimeout.
        /// </summary>
        private static CancellationTokenSource _continueToken;
        private static GattServiceProvider _serviceProvider;
        private static GattServiceProviderAdvertisingParameters _advertisingParams;
        private static GattLocalCharacteristic _deviceCharacteristic;
        private static GattLocalCharacteristic _transactionCharacteristic;
        private static GattLocalCharacteristic _signatureCharacteristic;
        private static GattLocalCharacteristic _processedCharacteristic;

        /// <summary>
        /// The item whose fields the characteristics currently serve; it is null before the first
        /// dequeue and after Stop or Dispose, and read handlers look it up at the moment of each
        /// read.
        /// </summary>
        public static BleRequest? ActiveRequest { get; private set; }

        // Events for state changes
        public static event EventHandler<BleRequest> RequestStarted;
        public static event EventHandler<BleRequest> RequestProcessed;
        public static event EventHandler<BleRequest> RequestTimeout;
        public static event EventHandler<GattSession> DeviceConnected;
        public static event EventHandler AdvertisementStarted;
        public static event EventHandler AdvertisementStopped;
        public static event EventHandler<BluetoothError> AdvertisementAborted;

        /// <summary>
        /// Checks run in order and the first failure is returned, so only one reason is ever
        /// reported even if several apply.
        /// </summary>
        public static async Task<SupportResult> CheckSupportAsync()
        {
            BluetoothAdapter adapter = await BluetoothAdapter.GetDefaultAsync();

            if (adapter == null)
            {
                return new SupportResult(false, "No Bluetooth adapter found.");
            }

            if (!adapter.IsLowEnergySupported)
            {
                return new SupportResult(false, "Bluetooth adapter does not support low energy mode.");
            }

            if (!adapter.IsPeripheralRoleSupported)
            {
                return new SupportResult(false, "Bluetooth adapter does not support peripheral role.");
            }

            Windows.Devices.Radios.Radio bluetoothRadio = await adapter.GetRadioAsync();

            if (bluetoothRadio == null)
            {
                return new SupportResult(false, "Bluetooth adapter does not have a radio.");
            }

            if (bluetoothRadio.State != Windows.Devices.Radios.RadioState.On)
            {
                return new SupportResult(false, "Bluetooth is turned off.");
            }

            return new SupportResult(true, null);
        }

        /// <summary>
        /// When not running, this starts the chain at once and sends the oldest queued item, which
        /// is not necessarily this one; otherwise the item waits behind the active one. The
        /// returned task stays pending until the chain it started has its wait cancelled or finds
        /// the queue empty.
        /// </summary>
        public static async Task EnqueueRequestAsync(BleRequest request)
        {
            RequestQueue.Enqueue(request);

            if (!Running)
            {
                await DequeueRequestAsync();
            }
        }

        /// <summary>
        /// Returns false at the first failed step; characteristics created and handlers attached
        /// before that point stay in place until Dispose detaches them.
        /// </summary>
        public static async Task<bool> InitializeAsync()
        {
            GattServiceProviderResult result = await GattServiceProvider.CreateAsync(_serviceUUID);

            if (result.Error != BluetoothError.Success)
            {
                return false;
            }
            _serviceProvider = result.ServiceProvider;

            // Both formats use exponent 0 and the unitless unit in the Bluetooth SIG namespace,
            // with the last argument as the description field; they differ only in the value type.
            GattPresentationFormat textFormat = GattPresentationFormat.FromParts(
                GattPresentationFormatTypes.Utf8,
                0,
                Convert.ToUInt16(PresentationFormats.Units.Unitless),
                Convert.ToByte(PresentationFormats.NamespaceId.BluetoothSigAssignedNumber),
                6);

            GattPresentationFormat booleanFormat = GattPresentationFormat.FromParts(
                GattPresentationFormatTypes.Boolean,
                0,
                Convert.ToUInt16(PresentationFormats.Units.Unitless),
                Convert.ToByte(PresentationFormats.NamespaceId.BluetoothSigAssignedNumber),
                6);

            // The device, transaction and signature characteristics are read and notify only, and
            // their reads need an encrypted link.
            GattLocalCharacteristicParameters deviceParams = new()
            {
                CharacteristicProperties = GattCharacteristicProperties.Read | GattCharacteristicProperties.Notify,
                ReadProtectionLevel = GattProtectionLevel.EncryptionRequired
            };
            deviceParams.PresentationFormats.Add(textFormat);

            GattLocalCharacteristicResult deviceResult = await _serviceProvider.Service.CreateCharacteristicAsync(_deviceUUID, deviceParams);

            if (deviceResult.Error != BluetoothError.Success)
            {
                return false;
            }
            _deviceCharacteristic = deviceResult.Characteristic;
            // The handler answers from ActiveRequest at read time, so a client that reads late
            // sees whichever item is active by then.
            _deviceCharacteristic.ReadRequested += DeviceCharacteristic_ReadRequestedAsync;

            GattLocalCharacteristicParameters transactionParams = new()
            {
                CharacteristicProperties = GattCharacteristicProperties.Read | GattCharacteristicProperties.Notify,
                ReadProtectionLevel = GattProtectionLevel.EncryptionRequired
            };
            transactionParams.PresentationFormats.Add(textFormat);

            GattLocalCharacteristicResult transactionResult = await _serviceProvider.Service.CreateCharacteristicAsync(_transactionUUID, transactionParams);

            if (transactionResult.Error != BluetoothError.Success)
            {
                return false;
            }
            _transactionCharacteristic = transactionResult.Characteristic;
            _transactionCharacteristic.ReadRequested += TransactionCharacteristic_ReadRequestedAsync;

            GattLocalCharacteristicParameters signatureParams = new()
            {
                CharacteristicProperties = GattCharacteristicProperties.Read | GattCharacteristicProperties.Notify,
                ReadProtectionLevel = GattProtectionLevel.EncryptionRequired
            };
            signatureParams.PresentationFormats.Add(textFormat);

            GattLocalCharacteristicResult signatureResult = await _serviceProvider.Service.CreateCharacteristicAsync(_signatureUUID, signatureParams);

            if (signatureResult.Error != BluetoothError.Success)
            {
                return false;
            }
            _signatureCharacteristic = signatureResult.Characteristic;
            _signatureCharacteristic.ReadRequested += SignatureCharacteristic_ReadRequestedAsync;

            // This is the only writable characteristic; both write options are allowed, and the
            // write handler sends a reply only for WriteWithResponse.
            GattLocalCharacteristicParameters processedParams = new()
            {
                CharacteristicProperties = GattCharacteristicProperties.Read | GattCharacteristicProperties.WriteWithoutResponse | GattCharacteristicProperties.Write | GattCharacteristicProperties.Notify,
                ReadProtectionLevel = GattProtectionLevel.EncryptionRequired,
                WriteProtectionLevel = GattProtectionLevel.EncryptionRequired
            };
            processedParams.PresentationFormats.Add(booleanFormat);

            GattLocalCharacteristicResult processedResult = await _serviceProvider.Service.CreateCharacteristicAsync(_processedUUID, processedParams);

            if (processedResult.Error != BluetoothError.Success)
            {
                return false;
            }
            _processedCharacteristic = processedResult.Characteristic;
            _processedCharacteristic.ReadRequested += ProcessedCharacteristic_ReadRequestedAsync;
            _processedCharacteristic.WriteRequested += ProcessedCharacteristic_WriteRequestedAsync;

            // Discoverable and connectable so that a central device can find the service and open
            // a connection to it.
            _advertisingParams = new()
            {
                IsDiscoverable = true,
                IsConnectable = true
            };

            // The status handler ignores successful changes and reacts only to errors.
            _serviceProvider.AdvertisementStatusChanged += ServiceProvider_AdvertisementStatusChangedAsync;

            return true;
        }

        /// <summary>
        /// The guard matters because an empty queue would make DequeueRequestAsync call Stop and
        /// raise AdvertisementStopped.
        /// </summary>
        public static async Task InitialDequeue()
        {
            if (RequestQueue.Count > 0)
            {
                await DequeueRequestAsync();
            }
        }

        /// <summary>
        /// AdvertisementStarted is raised on every call, even when advertising was already running
        /// or the provider is null, in which case the sender is null.
        /// </summary>
        public static void Start()
        {
            if ((_serviceProvider != null) &&
                !Running)
            {
                _serviceProvider.StartAdvertising(_advertisingParams);
                Running = true;
            }

            AdvertisementStarted?.Invoke(_serviceProvider, EventArgs.Empty);
        }

        /// <summary>
        /// Cancelling the wait first lets the pending ContinueDequeueAfterDelay return without
        /// raising RequestTimeout; queued items are then discarded, and AdvertisementStopped is
        /// raised on every call.
        /// </summary>
        public static void Stop()
        {
            CancelContinueToken();

            if ((_serviceProvider != null) &&
                Running)
            {
                _serviceProvider.StopAdvertising();
                Running = false;
            }

            AdvertisementStopped?.Invoke(_serviceProvider, EventArgs.Empty);

            ActiveRequest = null;
            RequestQueue.Clear();
        }

        /// <summary>
        /// After this, DequeueRequestAsync does nothing until InitializeAsync runs again; unlike
        /// Stop, it raises no event and keeps RequestQueue intact.
        /// </summary>
        public static void Dispose()
        {
            CancelContinueToken();

            if (_deviceCharacteristic != null)
            {
                _deviceCharacteristic.ReadRequested -= DeviceCharacteristic_ReadRequestedAsync;
            }

            if (_transactionCharacteristic != null)
            {
                _transactionCharacteristic.ReadRequested -= TransactionCharacteristic_ReadRequestedAsync;
            }

            if (_signatureCharacteristic != null)
            {
                _signatureCharacteristic.ReadRequested -= SignatureCharacteristic_ReadRequestedAsync;
            }

            if (_processedCharacteristic != null)
            {
                _processedCharacteristic.ReadRequested -= ProcessedCharacteristic_ReadRequestedAsync;
                _processedCharacteristic.WriteRequested -= ProcessedCharacteristic_WriteRequestedAsync;
            }

            if (_serviceProvider != null)
            {
                _serviceProvider.AdvertisementStatusChanged -= ServiceProvider_AdvertisementStatusChangedAsync;

                if (Running)
                {
                    _serviceProvider.StopAdvertising();
                    Running = false;
                }
            }

            _deviceCharacteristic = null;
            _transactionCharacteristic = null;
            _signatureCharacteristic = null;
            _processedCharacteristic = null;

            _advertisingParams = null;
            _serviceProvider = null;

            ActiveRequest = null;
        }

        /// <summary>
        /// Cancelling first ensures that a processed write or a new dequeue cuts the previous
        /// item's wait short, so the old item never times out.
        /// </summary>
        private static async Task DequeueRequestAsync()
        {
            CancelContinueToken();

            if (_serviceProvider != null)
            {
                if (RequestQueue.TryDequeue(out BleRequest item))
                {
                    if (!Running)
                    {
                        Start();
                    }

                    // Trigger notifications to tell the listening App to send a new BLE request.
                    ActiveRequest = item;
                    if (_deviceCharacteristic != null)
                    {
                        await _deviceCharacteristic.NotifyValueAsync(GetStringBuffer(item.Device));
                    }
                    if (_transactionCharacteristic != null)
                    {
                        await _transactionCharacteristic.NotifyValueAsync(GetStringBuffer(item.Transaction));
                    }
                    if (_signatureCharacteristic != null)
                    {
                        await _signatureCharacteristic.NotifyValueAsync(GetStringBuffer(item.Signature));
                    }

                    RequestStarted?.Invoke(_serviceProvider, item);

                    // Awaiting here keeps this call pending for up to 30 seconds and, after a
                    // timeout, for every later item in the chain.
                    await ContinueDequeueAfterDelay();
                }
                else
                {
                    // Nothing left to do, so stop the server.
                    Stop();
                }
            }
        }

        /// <summary>
        /// Each timeout dequeues again, so the calls nest: three unanswered items run about 90
        /// seconds (30000 ms each) before the empty queue makes DequeueRequestAsync call Stop.
        /// </summary>
        private static async Task ContinueDequeueAfterDelay()
        {
            CancelContinueToken();
            CancellationTokenSource token = new();
            _continueToken = token;

            try
            {
                // CancelContinueToken cancels this delay, and the resulting TaskCanceledException
                // ends the method quietly.
                await Task.Delay(REQUEST_TIMEOUT_MS, token.Token);
            }
            catch(TaskCanceledException)
            {
                return;
            }

            // The source is released here because it was never cancelled; leaving it set would
            // make the next CancelContinueToken cancel an already finished delay. If a newer
            // dequeue or Stop has already replaced or cleared it, that one has taken over.
            if (Interlocked.CompareExchange(ref _continueToken, null, token) != token)
            {
                return;
            }
            token.Dispose();

            // GetValueOrDefault passes a default BleRequest if ActiveRequest has been cleared in
            // the meantime.
            RequestTimeout?.Invoke(_serviceProvider, ActiveRequest.GetValueOrDefault());

            await DequeueRequestAsync();
        }

        /// <summary>
        /// Does nothing when no wait is pending; otherwise it cancels, disposes and clears the
        /// source, so a later call cannot touch it again.
        /// </summary>
        private static void CancelContinueToken()
        {
            if (_continueToken != null)
            {
                if(!_continueToken.IsCancellationRequested)
                {
                    _continueToken.Cancel();
                }

                _continueToken.Dispose();

                _continueToken = null;
            }
        }

        /// <summary>
        /// The deferral keeps the read open across the await and is released when the method ends.
        /// With no active request, every field answers with an empty buffer, so the processed
        /// characteristic then returns zero bytes instead of a boolean. While a request is active,
        /// processed always reads false.
        /// </summary>
        private static async Task HandleReadRequestAsync(GattReadRequestedEventArgs args, CharacteristicField field)
        {
            using Deferral deferral = args.GetDeferral();
            GattReadRequest readRequest = await args.GetRequestAsync();
            if (readRequest != null)
            {
                IBuffer buffer;
                if (ActiveRequest.HasValue)
                {
                    buffer = field switch
                    {
                        CharacteristicField.Device => GetStringBuffer(ActiveRequest.Value.Device),
                        CharacteristicField.Transaction => GetStringBuffer(ActiveRequest.Value.Transaction),
                        CharacteristicField.Signature => GetStringBuffer(ActiveRequest.Value.Signature),
                        CharacteristicField.Processed => GetBoolBuffer(false),
                        _ => GetStringBuffer(string.Empty),
                    };
                }
                else
                {
                    buffer = GetStringBuffer(string.Empty);
                }
                readRequest.RespondWithValue(buffer);
            }
        }

        /// <summary>
        /// Writes the UTF-8 bytes with no length prefix or terminator: "abc" gives 3 bytes, and an
        /// empty string gives a zero-length buffer.
        /// </summary>
        private static IBuffer GetStringBuffer(string value)
        {
            using DataWriter writer = new();
            writer.UnicodeEncoding = Windows.Storage.Streams.UnicodeEncoding.Utf8;
            writer.WriteString(value);
            return writer.DetachBuffer();
        }

        /// <summary>
        /// A single byte, 1 for true and 0 for false, matching the one-byte length the write
        /// handler expects.
        /// </summary>
        private static IBuffer GetBoolBuffer(bool value)
        {
            using DataWriter writer = new();
            writer.WriteBoolean(value);
            return writer.DetachBuffer();
        }

        /// <summary>
        /// Successful status changes return here, so only errors reach the switch below.
        /// </summary>
        private static async void ServiceProvider_AdvertisementStatusChangedAsync(
            GattServiceProvider sender, GattServiceProviderAdvertisementStatusChangedEventArgs args)
        {
            if (args.Error == BluetoothError.Success)
            {
                return;
            }

            switch (args.Status)
            {
                case GattServiceProviderAdvertisementStatus.Aborted:

                    // This is probably because the user turned off the Bluetooth radio so
                    // we need to attempt to restart the service again later. 
                    Running = false;

                    AdvertisementAborted?.Invoke(sender, args.Error);

                    // Restarts the chain with the next queued item; with an empty queue this stops
                    // the server and clears state. An active request instead keeps its pending
                    // 30-second wait; when it ends, the chain raises RequestTimeout and restarts
                    // advertising with the next queued item.
                    if (ActiveRequest == null)
                    {
                        await DequeueRequestAsync();
                    }

                    break;

                // Only Running is cleared here; the queue, ActiveRequest and any pending wait stay
                // as they are, and no event is raised.
                case GattServiceProviderAdvertisementStatus.Stopped:

                    // Assume this is from a radio state change (but can check the state to confirm).
                    Running = false;

                    break;
            }
        }

        /// <summary>
        /// The four read handlers are async void because the WinRT event delegate returns void;
        /// each one only tells HandleReadRequestAsync which field to serve.
        /// </summary>
        private static async void DeviceCharacteristic_ReadRequestedAsync(GattLocalCharacteristic sender, GattReadRequestedEventArgs args)
        {
            await HandleReadRequestAsync(args, CharacteristicField.Device);
        }

        private static async void TransactionCharacteristic_ReadRequestedAsync(GattLocalCharacteristic sender, GattReadRequestedEventArgs args)
        {
            await HandleReadRequestAsync(args, CharacteristicField.Transaction);
        }

        private static async void SignatureCharacteristic_ReadRequestedAsync(GattLocalCharacteristic sender, GattReadRequestedEventArgs args)
        {
            await HandleReadRequestAsync(args, CharacteristicField.Signature);
        }

        private static async void ProcessedCharacteristic_ReadRequestedAsync(GattLocalCharacteristic sender, GattReadRequestedEventArgs args)
        {
            await HandleReadRequestAsync(args, CharacteristicField.Processed);
        }

        /// <summary>
        /// Only a one-byte value is acted on: a nonzero byte reads as true and zero as false. A
        /// zero byte is acknowledged but changes nothing, and a wrong length is rejected only when
        /// the client expects a response.
        /// </summary>
        private static async void ProcessedCharacteristic_WriteRequestedAsync(GattLocalCharacteristic sender, GattWriteRequestedEventArgs args)
        {
            using Deferral deferral = args.GetDeferral();
            GattWriteRequest writeRequest = await args.GetRequestAsync();
            if (writeRequest != null)
            {
                if (writeRequest.Value.Length == 1)
                {
                    using DataReader reader = DataReader.FromBuffer(writeRequest.Value);

                    bool processed = reader.ReadBoolean();

                    // The reply is sent before the events and notification below, so the writer is
                    // answered even if those are slow.
                    if (writeRequest.Option == GattWriteOption.WriteWithResponse)
                    {
                        writeRequest.Respond();
                    }

                    if (processed)
                    {
                        // RequestProcessed carries the active item, or a default BleRequest if
                        // none is active; DeviceConnected carries the session of the client that
                        // wrote.
                        RequestProcessed?.Invoke(_serviceProvider, ActiveRequest.GetValueOrDefault());

                        DeviceConnected?.Invoke(_serviceProvider, args.Session);

                        // Do notify to let the listening App know that the request has been processed. 
                        if (_processedCharacteristic != null)
                        {
                            // Notifies every subscribed client with true.
                            await _processedCharacteristic.NotifyValueAsync(GetBoolBuffer(true));
                        }

                        // The write is answered, so its deferral is released before the next
                        // request's notifications and 30-second wait.
                        deferral.Complete();

                        // Dequeuing cancels the processed item's wait so it never times out; if
                        // the queue is empty, this stops the server instead.
                        await DequeueRequestAsync();
                    }
                }
                else if (writeRequest.Option == GattWriteOption.WriteWithResponse)
                {
                    writeRequest.RespondWithProtocolError(GattProtocolError.InvalidAttributeValueLength);
                }
            }
        }
    }
}
