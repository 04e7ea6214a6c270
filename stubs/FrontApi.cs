// Stand-in for the POS host's API assembly (Resto.Front.Api): only the members that the plug-in calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static ILog Log { get; set; }
        public static ILicensingService Licensing { get; set; }
        public static IPluginIntegrationService Integration { get; set; }
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message, Exception exception);
    }

    public interface ILicensingService
    {
    }

    public interface IPluginIntegrationService
    {
    }

    public interface IPaymentProcessor
    {
    }

    public interface IChequeTaskProcessor
    {
    }

    public interface ITerminal
    {
        string Name { get; }
    }

    public interface ITerminalsGroup
    {
        string Name { get; }
    }

    public interface IRestaurant
    {
        string Name { get; }
    }

    public interface IEditSession
    {
        void ChangeOrderItemComment(string comment, IDeliveryOrder order, IOrderCookingItem item);
    }

    public interface IOperationService
    {
        ITerminal GetHostTerminal();
        ITerminalsGroup GetHostTerminalsGroup();
        IRestaurant GetHostRestaurant();
        IDeliveryOrder GetDeliveryOrderById(Guid id);
        IEditSession CreateEditSession();
        void SubmitChanges(ICredentials credentials, IEditSession editSession);
        ICredentials AuthenticateByPin(string pin);
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor);
    }

    public sealed class EntityChangedEventArgs<T>
    {
        public T Entity { get; set; }
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; }
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
        }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrderItem
    {
        Guid Id { get; }
    }

    public interface IOrderCookingItem : IOrderItem
    {
    }

    public interface IDeliveryOrder
    {
        Guid Id { get; }
        int Number { get; }
        string DeliveryId { get; }
        string OriginName { get; }
        DateTime ExpectedDeliverTime { get; }
        IReadOnlyList<IOrderItem> Items { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class EntityAlreadyInUseException : Exception
    {
        public EntityAlreadyInUseException(string message) : base(message)
        {
        }
    }

    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message)
        {
        }
    }
}
