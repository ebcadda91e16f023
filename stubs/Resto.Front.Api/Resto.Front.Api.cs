// Заглушка API плагинов iiko Front (Resto.Front.Api). iiko Front - программа, которая загружает плагин
// и передаёт ему заказы и сервисы; здесь описаны только те члены, которые читает библиотека.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api
{
    /// <summary>
    /// Сервис операций iiko Front
    /// </summary>
    public interface IOperationService
    {
        /// <summary>
        /// The real Resto.Front.Api IOperationService has many more members, including methods to
        /// read and edit orders. This stub declares only this lookup and has no implementation.
        /// </summary>
        IClient TryGetClientById(Guid clientId);
    }
}

namespace Resto.Front.Api.Data.Brd
{
    /// <summary>
    /// The real client interface exposes more client data. Here it has only the phone list.
    /// </summary>
    public interface IClient
    {
        IReadOnlyList<IPhone> Phones { get; }
    }

    public interface IPhone
    {
        bool IsMain { get; }
        string Value { get; }
    }

    /// <summary>
    /// These marker interfaces are empty here, while their real counterparts in Resto.Front.Api
    /// carry members. Code compiled against this stub can only pass them along, not read them.
    /// </summary>
    public interface IAddress { }

    public interface IMarketingSource { }
}

namespace Resto.Front.Api.Data.Common
{
    public interface IEntity { }

    public interface IVersionedEntity { }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPriceCategory { }
}

namespace Resto.Front.Api.Data.Organization.Sections
{
    public interface ITable { }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentItem { }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser { }
}

namespace Resto.Front.Api.Editors.Stubs
{
    public interface IOrderStub { }

    public interface IDeliveryOrderStub { }
}

namespace Resto.Front.Api.Data.Orders
{
    /// <summary>
    /// The enum has no named values here, unlike the real status enum, so only
    /// default(OrderStatus), which is 0, or a cast number can occur.
    /// </summary>
    public enum OrderStatus { }

    public enum DeliveryStatus { }

    public interface IOrderGuestItem { }

    public interface IOrderRootItem { }

    public interface IOrderCombo { }

    public interface IOrderType { }

    public interface IDiscountItem { }

    public interface IAppliedDiscountItem { }

    public interface IIikoCard51OrderInfo { }

    public interface IDeliveryCancelCause { }

    public interface IExternalCourierServiceData { }

    /// <summary>
    /// Заказ iiko Front
    /// </summary>
    public interface IOrder
    {
        Guid Id { get; }
        decimal FullSum { get; }
        decimal ResultSum { get; }
        DateTime OpenTime { get; }
        DateTime? BillTime { get; }
        DateTime? CloseTime { get; }
        int RepeatBillNumber { get; }
        int? FiscalChequeNumber { get; }
        int Number { get; }
        bool IsBanquetOrder { get; }
        decimal ProcessedPaymentsSum { get; }
        int EstimatedGuestsCount { get; }
        string OriginName { get; }
        string Comment { get; }
        DateTime? PricingTime { get; }
        bool WasPrepaid { get; }
        bool IsTopCookingPriority { get; }
        int CookingPriority { get; }
        string TabName { get; }
        Guid? StornedOrderId { get; }
        Guid LastChangedTerminalId { get; }
        int Revision { get; }
        OrderStatus Status { get; }
        IIikoCard51OrderInfo IikoCard51Info { get; }
        IReadOnlyList<IDiscountItem> Discounts { get; }
        IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts { get; }
        IReadOnlyList<Guid> CustomerIds { get; }
        IReadOnlyList<IOrderGuestItem> Guests { get; }
        IPriceCategory PriceCategory { get; }
        IOrderType OrderType { get; }
        IUser Cashier { get; }
        IUser Waiter { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<IPaymentItem> Donations { get; }
        IReadOnlyList<ITable> Tables { get; }
        IReadOnlyList<IOrderCombo> Combos { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
    }

    /// <summary>
    /// Заказ доставки iiko Front
    /// </summary>
    public interface IDeliveryOrder : IOrder
    {
        Guid? SourceId { get; }
        Guid DeliveryId { get; }
        IClient Client { get; }
        IUser Courier { get; }
        IExternalCourierServiceData ExternalCourierServiceData { get; }
        IUser DeliveryOperator { get; }
        bool IsCourierSelectedManually { get; }
        DeliveryStatus DeliveryStatus { get; }
        IDeliveryCancelCause CancelCause { get; }
        string CancelComment { get; }
        DateTime? CancelTime { get; }
        string Phone { get; }
        string Email { get; }
        string ClientName { get; }
        IAddress Address { get; }
        DateTime CreateTime { get; }
        DateTime ExpectedDeliverTime { get; }
        DateTime? ConfirmTime { get; }
        DateTime? CookingFinishTime { get; }
        DateTime? PrintTime { get; }
        DateTime? SendTime { get; }
        DateTime? ActualDeliverTime { get; }
        DateTime? DeliveryCloseTime { get; }
        DateTime? PredictedCookingCompleteTime { get; }
        DateTime? PredictedDeliveryTime { get; }
        bool IsPrintedBillActual { get; }
        TimeSpan? Duration { get; }
        string CafeAddress { get; }
        bool HasProblem { get; }
        string ProblemComment { get; }
        bool SplitBetweenPersons { get; }
        IMarketingSource MarketingSource { get; }
        double? Latitude { get; }
        double? Longitude { get; }
        int? IndexInCourierRoute { get; }
        bool IsCustomerAuthorizedInIikoBiz { get; }
        string LastVerifiedDeliveryRestrictionsHash { get; }
        string CustomApiData { get; }
        TimeSpan? ExpectedDuration { get; }
        Guid? MovedDeliveryId { get; }
    }
}
