/*
 * Adds a cooking comment to the items of delivery orders whose origin is EVO, reacting to the
 * notification stream of delivery order changes. The constructor builds a retry policy and
 * subscribes OnDeliveryOrderChanged to that stream. Each notification reloads the order, picks the
 * cooking items not yet in the shared id list, comments them in one edit session and records their
 * ids. Every attempt runs under a lock on that list, so concurrent notifications cannot comment
 * the same item twice. Disposing the handler ends the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Polly;
using Polly.Retry;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Serilog;

namespace Plugin.App.EventsHandlers;

[Precreation]
public sealed class DeliveryOrderHandler : IEventsHandler, IDisposable
{
    private readonly IDisposable _subscription;
    private readonly ICredentials _credentials;
    private readonly IOperationService _operations;
    /// <summary>
    /// Ids of items that already have a comment; this list is also the lock object, and it is only
    /// read or changed while the lock is held.
    /// </summary>
    private readonly List<Guid> _commentedItems;
    private readonly AsyncRetryPolicy<bool> _asyncRetryPolicy;
    private readonly ILogger _logger;

    public DeliveryOrderHandler(
        ICredentials credentials,
        INotificationService notification, 
        IOperationService operations, 
        ILogger logger)
    {
        _logger = logger;
        _credentials = credentials;
        _operations = operations;
        _commentedItems = new List<Guid>();
        // Retries when an attempt returns false or throws EntityAlreadyInUseException, up to 25
        // times with a fixed 2 second wait. An order that stays locked is therefore tried for
        // about 50 seconds before the last result or exception reaches the caller.
        _asyncRetryPolicy = Policy
            .HandleResult<bool>(item => !item)
            .Or<EntityAlreadyInUseException>()
            .WaitAndRetryAsync(25, _ => TimeSpan.FromSeconds(2));

        _subscription = new CompositeDisposable
        {
            notification.DeliveryOrderChanged
                .Select(item => item.Entity)
                .Subscribe(OnDeliveryOrderChanged)
        };
    }

    /// <summary>
    /// Runs on every change of any delivery order, but only EVO orders are handled; the catches
    /// below see the policy's last failure.
    /// </summary>
    internal async void OnDeliveryOrderChanged(IDeliveryOrder deliveryOrder)
    {
        try{
            if (deliveryOrder.OriginName == "EVO"){
                await _asyncRetryPolicy.ExecuteAsync(() =>
                {
                    return Task.Run(() =>
                    {
                        Monitor.Enter(_commentedItems);
                        try
                        {
                            var comment = $"Приготовить к {deliveryOrder.ExpectedDeliverTime:dd.MM HH:mm}";

                            // Reloads the order by id, so items added since the notification are
                            // seen.
                            deliveryOrder = _operations.GetDeliveryOrderById(deliveryOrder.Id);

                            var items = deliveryOrder.Items
                                .Where(item => !_commentedItems.Contains(item.Id))
                                .OfType<IOrderCookingItem>();

                            if(items.Any())
                            {
                                var editSession = _operations.CreateEditSession();

                                // All new items share one edit session and one submit; the query
                                // is evaluated again here, and the list is unchanged since the Any
                                // check.
                                items
                                    .ToList()
                                    .ForEach(item => editSession.ChangeOrderItemComment(comment, deliveryOrder, item));

                                _operations.SubmitChanges(_credentials, editSession);

                                _logger.Information("К заказу {OrderNumber}:{DeliveryId} добавлен коментарий {Comment}", deliveryOrder.Number, deliveryOrder.DeliveryId, comment);

                                // Ids are recorded only after SubmitChanges returns, so a failed
                                // submit leaves the items eligible on the next attempt.
                                items
                                    .Select(item => item.Id)
                                    .ToList()
                                    .ForEach(_commentedItems.Add);
                            }

                            return true;
                        }
                        catch(EntityAlreadyInUseException ex)
                        {
                            _logger.Information(ex.Message);

                            // Rethrown so the policy treats a locked order as a retryable failure.
                            throw;
                        }
                        catch (EntityNotFoundException)
                        {
                            // A missing order ends the retries as if the attempt had succeeded.
                            return true;
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, ex.Message);
                        
                            // Any other failure is logged and returns false, which the policy also
                            // retries.
                            return false;
                        }
                        finally
                        {
                            Monitor.Exit(_commentedItems);
                        }
                    });
                });
            }
        }
        catch(EntityAlreadyInUseException ex)
        {
            _logger.Information(ex.Message);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, ex.Message);
        }
    }

    public void Dispose()
    {
        _subscription.Dispose();
        GC.SuppressFinalize(this);
    }
}
