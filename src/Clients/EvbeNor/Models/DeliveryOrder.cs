/*
 * Builds a mutable snapshot of a delivery order by copying each value it reads from an
 * IDeliveryOrder into settable properties of its own. The constructor is where the data comes in;
 * after that, any caller can overwrite a property through the public setters. The copy is shallow:
 * clients, users, addresses and lists remain the same objects the source holds. BillCode,
 * IsBonusesSpend and PaymentLimit are never read from the source and keep their default values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors.Stubs;

namespace Clients.EvbeNor.Models
{
    /// <summary>
    /// Implements the delivery, order and stub interfaces at once, so one instance can be passed
    /// wherever any of them is expected. A member that appears in several of these interfaces maps
    /// to the single public property of that name.
    /// </summary>
    public sealed class DeliveryOrder : IDeliveryOrder, IOrder, ISerializable, IEntity, IVersionedEntity, IOrderStub, IDeliveryOrderStub
    {
        /// <summary>
        /// A null deliveryOrder throws NullReferenceException at the first read of Id, before any
        /// property is set. Each value is read once and never reread, so later changes on the
        /// source do not show up here.
        /// </summary>
        public DeliveryOrder(IDeliveryOrder deliveryOrder)
        {
            Id = deliveryOrder.Id;
            SourceId = deliveryOrder.SourceId;
            DeliveryId = deliveryOrder.DeliveryId;
            Client = deliveryOrder.Client;
            Courier = deliveryOrder.Courier;
            ExternalCourierServiceData = deliveryOrder.ExternalCourierServiceData;
            DeliveryOperator = deliveryOrder.DeliveryOperator;
            IsCourierSelectedManually = deliveryOrder.IsCourierSelectedManually;
            DeliveryStatus = deliveryOrder.DeliveryStatus;
            CancelCause = deliveryOrder.CancelCause;
            CancelComment = deliveryOrder.CancelComment;
            CancelTime = deliveryOrder.CancelTime;
            Phone = deliveryOrder.Phone;
            Email = deliveryOrder.Email;
            ClientName = deliveryOrder.ClientName;
            Comment = deliveryOrder.Comment;
            Address = deliveryOrder.Address;
            CreateTime = deliveryOrder.CreateTime;
            ExpectedDeliverTime = deliveryOrder.ExpectedDeliverTime;
            ConfirmTime = deliveryOrder.ConfirmTime;
            CookingFinishTime = deliveryOrder.CookingFinishTime;
            PrintTime = deliveryOrder.PrintTime;
            SendTime = deliveryOrder.SendTime;
            ActualDeliverTime = deliveryOrder.ActualDeliverTime;
            DeliveryCloseTime = deliveryOrder.DeliveryCloseTime;
            PredictedCookingCompleteTime = deliveryOrder.PredictedCookingCompleteTime;
            PredictedDeliveryTime = deliveryOrder.PredictedDeliveryTime;
            IsPrintedBillActual = deliveryOrder.IsPrintedBillActual;
            Duration = deliveryOrder.Duration;
            CafeAddress = deliveryOrder.CafeAddress;
            HasProblem = deliveryOrder.HasProblem;
            ProblemComment = deliveryOrder.ProblemComment;
            SplitBetweenPersons = deliveryOrder.SplitBetweenPersons;
            MarketingSource = deliveryOrder.MarketingSource;
            Latitude = deliveryOrder.Latitude;
            Longitude = deliveryOrder.Longitude;
            IndexInCourierRoute = deliveryOrder.IndexInCourierRoute;
            IsCustomerAuthorizedInIikoBiz = deliveryOrder.IsCustomerAuthorizedInIikoBiz;
            LastVerifiedDeliveryRestrictionsHash = deliveryOrder.LastVerifiedDeliveryRestrictionsHash;
            CustomApiData = deliveryOrder.CustomApiData;
            ExpectedDuration = deliveryOrder.ExpectedDuration;
            MovedDeliveryId = deliveryOrder.MovedDeliveryId;
            FullSum = deliveryOrder.FullSum;
            ResultSum = deliveryOrder.ResultSum;
            Discounts = deliveryOrder.Discounts;
            AppliedDiscounts = deliveryOrder.AppliedDiscounts;
            CustomerIds = deliveryOrder.CustomerIds;
            // Guests is the only list that is normalized. A null or empty source list becomes a
            // new empty List, so Guests is never null after construction. For example, null gives
            // an empty list, while a source list with two guests is kept as that same instance.
            Guests = deliveryOrder.Guests != null && deliveryOrder.Guests.Any() ? deliveryOrder.Guests : Enumerable.Empty<IOrderGuestItem>().ToList();
            // Items, Payments and the other lists are assigned as they are. A null on the source
            // stays null here, so callers must check these lists themselves.
            Items = deliveryOrder.Items;
            Payments = deliveryOrder.Payments;
            Donations = deliveryOrder.Donations;
            Status = deliveryOrder.Status;
            OpenTime = deliveryOrder.OpenTime;
            BillTime = deliveryOrder.BillTime;
            CloseTime = deliveryOrder.CloseTime;
            RepeatBillNumber = deliveryOrder.RepeatBillNumber;
            FiscalChequeNumber = deliveryOrder.FiscalChequeNumber;
            Number = deliveryOrder.Number;
            Tables = deliveryOrder.Tables;
            Waiter = deliveryOrder.Waiter;
            Cashier = deliveryOrder.Cashier;
            IsBanquetOrder = deliveryOrder.IsBanquetOrder;
            ProcessedPaymentsSum = deliveryOrder.ProcessedPaymentsSum;
            EstimatedGuestsCount = deliveryOrder.EstimatedGuestsCount;
            OrderType = deliveryOrder.OrderType;
            OriginName = deliveryOrder.OriginName;
            PricingTime = deliveryOrder.PricingTime;
            Combos = deliveryOrder.Combos;
            IikoCard51Info = deliveryOrder.IikoCard51Info;
            WasPrepaid = deliveryOrder.WasPrepaid;
            IsTopCookingPriority = deliveryOrder.IsTopCookingPriority;
            CookingPriority = deliveryOrder.CookingPriority;
            PriceCategory = deliveryOrder.PriceCategory;
            TabName = deliveryOrder.TabName;
            StornedOrderId = deliveryOrder.StornedOrderId;
            LastChangedTerminalId = deliveryOrder.LastChangedTerminalId;
            Revision = deliveryOrder.Revision;
        }

        /// <summary>
        /// Id and the other Guid values are value types, so they hold their own copies. The
        /// reference-typed properties, by contrast, share their objects with the source.
        /// </summary>
        public Guid Id { get; set; }

        public Guid? SourceId { get; set; }

        public Guid DeliveryId { get; set; }

        /// <summary>
        /// Client, Courier and the other interface-typed values are references to the source's
        /// objects. Changes made through them are seen by both the source and this snapshot.
        /// </summary>
        public IClient Client { get; set; }

        public IUser Courier { get; set; }

        public IExternalCourierServiceData ExternalCourierServiceData { get; set; }

        public IUser DeliveryOperator { get; set; }

        public bool IsCourierSelectedManually { get; set; }

        public DeliveryStatus DeliveryStatus { get; set; }

        public IDeliveryCancelCause CancelCause { get; set; }

        public string CancelComment { get; set; }

        public DateTime? CancelTime { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public string ClientName { get; set; }

        public string Comment { get; set; }

        public IAddress Address { get; set; }

        /// <summary>
        /// CreateTime and ExpectedDeliverTime are non-nullable, so they always hold a value. The
        /// nullable times that follow keep whatever null the source had, and no default time is
        /// filled in.
        /// </summary>
        public DateTime CreateTime { get; set; }

        public DateTime ExpectedDeliverTime { get; set; }

        public DateTime? ConfirmTime { get; set; }

        public DateTime? CookingFinishTime { get; set; }

        public DateTime? PrintTime { get; set; }

        public DateTime? SendTime { get; set; }

        public DateTime? ActualDeliverTime { get; set; }

        public DateTime? DeliveryCloseTime { get; set; }

        public DateTime? PredictedCookingCompleteTime { get; set; }

        public DateTime? PredictedDeliveryTime { get; set; }

        public bool IsPrintedBillActual { get; set; }

        public TimeSpan? Duration { get; set; }

        public string CafeAddress { get; set; }

        public bool HasProblem { get; set; }

        public string ProblemComment { get; set; }

        public bool SplitBetweenPersons { get; set; }

        public IMarketingSource MarketingSource { get; set; }

        /// <summary>
        /// Latitude and Longitude are copied independently. One can be null while the other has a
        /// value if the source reports them that way.
        /// </summary>
        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public int? IndexInCourierRoute { get; set; }

        public bool IsCustomerAuthorizedInIikoBiz { get; set; }

        public string LastVerifiedDeliveryRestrictionsHash { set; get; }

        public string CustomApiData { set; get; }

        public TimeSpan? ExpectedDuration { set; get; }

        public Guid? MovedDeliveryId { set; get; }

        /// <summary>
        /// FullSum and ResultSum are copied as numbers and are not recomputed from Items, Discounts
        /// or Payments. Editing those lists later leaves the sums unchanged.
        /// </summary>
        public decimal FullSum { get; set; }
        public decimal ResultSum { get; set; }
        public IReadOnlyList<IDiscountItem> Discounts { get; set; }
        public IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts { get; set; }
        public IReadOnlyList<Guid> CustomerIds { get; set; }
        public IReadOnlyList<IOrderGuestItem> Guests { get; set; }
        public IReadOnlyList<IOrderRootItem> Items { get; set; }
        public IReadOnlyList<IPaymentItem> Payments { get; set; }
        public IReadOnlyList<IPaymentItem> Donations { get; set; }
        public OrderStatus Status { get; set; }
        public DateTime OpenTime { get; set; }
        public DateTime? BillTime { get; set; }
        public DateTime? CloseTime { get; set; }
        public int RepeatBillNumber { get; set; }
        public int? FiscalChequeNumber { get; set; }
        public int Number { get; set; }
        public IReadOnlyList<ITable> Tables { get; set; }
        public IUser Waiter { get; set; }
        public IUser Cashier { get; set; }
        public bool IsBanquetOrder { get; set; }
        public decimal ProcessedPaymentsSum { get; set; }
        public int EstimatedGuestsCount { get; set; }
        public IOrderType OrderType { get; set; }
        public string OriginName { get; set; }
        public DateTime? PricingTime { get; set; }
        public IReadOnlyList<IOrderCombo> Combos { get; set; }
        public IIikoCard51OrderInfo IikoCard51Info { get; set; }
        public bool WasPrepaid { get; set; }
        public bool IsTopCookingPriority { get; set; }
        public int CookingPriority { get; set; }
        public IPriceCategory PriceCategory { get; set; }
        public string TabName { get; set; }
        public Guid? StornedOrderId { get; set; }
        public Guid LastChangedTerminalId { get; set; }
        public int Revision { get; set; }
        /// <summary>
        /// The constructor does not touch BillCode, IsBonusesSpend or PaymentLimit. They start as
        /// null, false and the default of PaymentLimit's type until a caller sets them.
        /// </summary>
        public string BillCode { get; set; }
        public bool IsBonusesSpend { get; set; }
        public PaymentLimit PaymentLimit { get; set; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
