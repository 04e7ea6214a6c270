// Stand-in for the POS host program: its users, delivery orders and log, in memory. It checks no licence.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Security.Authentication;
using System.Threading;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;

namespace StandInHost
{
    public sealed class FrontHost : IOperationService, INotificationService, ILog, ILicensingService, IPluginIntegrationService,
        ITerminal, ITerminalsGroup, IRestaurant
    {
        private readonly HashSet<string> _pins;
        private readonly Dictionary<Guid, DeliveryOrder> _orders = new Dictionary<Guid, DeliveryOrder>();
        private readonly Subject<EntityChangedEventArgs<IDeliveryOrder>> _deliveryOrderChanged =
            new Subject<EntityChangedEventArgs<IDeliveryOrder>>();
        private long _activity;
        private int _lastNumber;

        public FrontHost(params string[] pins)
        {
            _pins = new HashSet<string>(pins);
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Log = this;
            PluginContext.Licensing = this;
            PluginContext.Integration = this;
        }

        public ConcurrentQueue<string> LogLines { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// These names are fixed here, where a real host reports the names of its own terminal,
        /// group and restaurant.
        /// </summary>
        string ITerminal.Name => "Terminal 1";

        string ITerminalsGroup.Name => "Hall";

        string IRestaurant.Name => "Restaurant";

        public IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged => _deliveryOrderChanged;

        public ITerminal GetHostTerminal() => this;

        public ITerminalsGroup GetHostTerminalsGroup() => this;

        public IRestaurant GetHostRestaurant() => this;

        /// <summary>
        /// Log lines only go to this in-memory queue, where the real host writes them to its own
        /// log.
        /// </summary>
        public void Info(string message) => LogLines.Enqueue("INFO " + message);

        public void Warn(string message) => LogLines.Enqueue("WARN " + message);

        public void Error(string message, Exception exception) => LogLines.Enqueue($"ERROR {message} ({exception?.GetType().Name})");

        public ICredentials AuthenticateByPin(string pin)
        {
            return _pins.Contains(pin) ? new Credentials() : throw new AuthenticationException("No user has this PIN.");
        }

        public Guid AddOrder(string originName, DateTime expectedDeliverTime, IEnumerable<string> cookingItems, IEnumerable<string> otherItems)
        {
            var order = new DeliveryOrder { OriginName = originName, ExpectedDeliverTime = expectedDeliverTime };
            order.Items.AddRange(cookingItems.Select(name => new CookingItem { Name = name }));
            order.Items.AddRange(otherItems.Select(name => new OrderItem { Name = name }));
            lock (_orders)
            {
                order.Number = ++_lastNumber;
                order.DeliveryId = "D" + order.Number;
                _orders.Add(order.Id, order);
            }

            ChangeOrder(order.Id, _ => { });
            return order.Id;
        }

        public void ChangeOrder(Guid id, Action<DeliveryOrder> change)
        {
            DeliveryOrder order;
            lock (_orders)
            {
                order = Find(id);
                change(order);
                order = order.Copy();
            }

            Raise(order);
        }

        // Marks an order as open on another terminal, which raises no change.
        public void SetInUse(Guid id, bool inUse)
        {
            lock (_orders)
            {
                Find(id).InUse = inUse;
            }
        }

        public IReadOnlyList<DeliveryOrder> GetOrders()
        {
            lock (_orders)
            {
                return _orders.Values.Select(order => order.Copy()).OrderBy(order => order.Number).ToList();
            }
        }

        public IDeliveryOrder GetDeliveryOrderById(Guid id)
        {
            lock (_orders)
            {
                return Find(id).Copy();
            }
        }

        public IEditSession CreateEditSession() => new EditSession();

        public void SubmitChanges(ICredentials credentials, IEditSession editSession)
        {
            var changes = ((EditSession)editSession).Changes.GroupBy(change => change.OrderId).ToList();
            lock (_orders)
            {
                if (changes.Any(order => Find(order.Key).InUse))
                {
                    throw new EntityAlreadyInUseException("The order is open on another terminal.");
                }

                foreach (var order in changes)
                {
                    ChangeOrder(order.Key, changed => order.ToList().ForEach(change =>
                        changed.Items.Single(item => item.Id == change.ItemId).Comment = change.Comment));
                }
            }
        }

        // Takes no payments and prints no cheques.
        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor) => Disposable.Empty;

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor) => Disposable.Empty;

        // Returns once no order has been read, changed or raised for the given time.
        public void WaitIdle(TimeSpan quiet)
        {
            long seen;
            do
            {
                seen = Interlocked.Read(ref _activity);
                Thread.Sleep(quiet);
            }
            while (seen != Interlocked.Read(ref _activity));
        }

        private DeliveryOrder Find(Guid id)
        {
            Interlocked.Increment(ref _activity);
            return _orders.TryGetValue(id, out var order) ? order : throw new EntityNotFoundException($"Order {id} is not found.");
        }

        private void Raise(DeliveryOrder order)
        {
            Interlocked.Increment(ref _activity);
            _deliveryOrderChanged.OnNext(new EntityChangedEventArgs<IDeliveryOrder> { Entity = order });
        }

        private sealed class Credentials : ICredentials
        {
        }

        private sealed class EditSession : IEditSession
        {
            public List<(string Comment, Guid OrderId, Guid ItemId)> Changes { get; } = new List<(string, Guid, Guid)>();

            public void ChangeOrderItemComment(string comment, IDeliveryOrder order, IOrderCookingItem item)
            {
                Changes.Add((comment, order.Id, item.Id));
            }
        }
    }

    public class OrderItem : IOrderItem
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Comment { get; set; }

        internal OrderItem Copy() => (OrderItem)MemberwiseClone();
    }

    public sealed class CookingItem : OrderItem, IOrderCookingItem
    {
    }

    public sealed class DeliveryOrder : IDeliveryOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; set; }
        public string DeliveryId { get; set; }
        public string OriginName { get; set; }
        public DateTime ExpectedDeliverTime { get; set; }
        public bool InUse { get; set; }
        public List<OrderItem> Items { get; private set; } = new List<OrderItem>();

        IReadOnlyList<IOrderItem> IDeliveryOrder.Items => Items;

        internal DeliveryOrder Copy()
        {
            var copy = (DeliveryOrder)MemberwiseClone();
            copy.Items = Items.Select(item => item.Copy()).ToList();
            return copy;
        }
    }
}
