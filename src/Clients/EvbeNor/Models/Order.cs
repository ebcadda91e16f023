/*
 * Builds a mutable, shallow snapshot of an order by copying the values it reads from an IOrder
 * into settable properties. Phone, BillCode, IsBonusesSpend, Client and PaymentLimit are never
 * read from the source and keep their defaults until a caller assigns them.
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
    /// Implements the order and stub interfaces through one set of public properties, so this
    /// instance can be handed to code expecting any of them.
    /// </summary>
    public sealed class Order : IOrder, ISerializable, IEntity, IVersionedEntity, IOrderStub
    {
        /// <summary>
        /// A null order fails at the first read of Id with NullReferenceException. Lists and
        /// interface-typed values are assigned by reference, so they stay shared with the source
        /// and keep any null it has.
        /// </summary>
        public Order(IOrder order)
        {
            Id = order.Id;
            FullSum = order.FullSum;
            ResultSum = order.ResultSum;
            OpenTime = order.OpenTime;
            BillTime = order.BillTime;
            CloseTime = order.CloseTime;
            RepeatBillNumber = order.RepeatBillNumber;
            FiscalChequeNumber = order.FiscalChequeNumber;
            Number = order.Number;
            IsBanquetOrder = order.IsBanquetOrder;
            ProcessedPaymentsSum = order.ProcessedPaymentsSum;
            EstimatedGuestsCount = order.EstimatedGuestsCount;
            OriginName = order.OriginName;
            Comment = order.Comment;
            PricingTime = order.PricingTime;
            WasPrepaid = order.WasPrepaid;
            IsTopCookingPriority = order.IsTopCookingPriority;
            CookingPriority = order.CookingPriority;
            TabName = order.TabName;
            StornedOrderId = order.StornedOrderId;
            LastChangedTerminalId = order.LastChangedTerminalId;
            Revision = order.Revision;
            Status = order.Status;
            IikoCard51Info = order.IikoCard51Info;
            Discounts = order.Discounts;
            AppliedDiscounts = order.AppliedDiscounts;
            CustomerIds = order.CustomerIds;
            // Guests alone is normalized. A null or empty source list becomes a new empty List,
            // while a non-empty one is kept as that same instance.
            Guests = order.Guests != null && order.Guests.Any() ? order.Guests : Enumerable.Empty<IOrderGuestItem>().ToList();
            PriceCategory = order.PriceCategory;
            OrderType = order.OrderType;
            Cashier = order.Cashier;
            Waiter = order.Waiter;
            Payments = order.Payments;
            Donations = order.Donations;
            Tables = order.Tables;
            Combos = order.Combos;
            // Items is read last but copied like the other lists, so a null on the source still
            // leaves the Items property null.
            Items = order.Items;
        }
        
        public Guid Id { get; set; }

        /// <summary>
        /// Sums are stored values taken from the source and are not recalculated from Items or
        /// Payments.
        /// </summary>
        public decimal FullSum { get; set; }

        public decimal ResultSum { get; set; }

        public DateTime OpenTime { get; set; }

        public DateTime? BillTime { get; set; }

        public DateTime? CloseTime { get; set; }

        public int RepeatBillNumber { get; set; }

        public int? FiscalChequeNumber { get; set; }

        public int Number { get; set; }

        public bool IsBanquetOrder { get; set; }

        public decimal ProcessedPaymentsSum { get; set; }

        public int EstimatedGuestsCount { get; set; }

        public string OriginName { get; set; }

        public string Comment { get; set; }

        public DateTime? PricingTime { get; set; }
 
        public bool WasPrepaid { get; set; }

        public bool IsTopCookingPriority { get; set; }

        public int CookingPriority { get; set; }

        public string TabName { get; set; }

        public Guid? StornedOrderId { get; set; }

        public Guid LastChangedTerminalId { get; set; }

        /// <summary>
        /// Revision is a plain int copied once, so it reflects the source only as it was at
        /// construction.
        /// </summary>
        public int Revision { get; set; }
        public OrderStatus Status { get; set; }
        public IIikoCard51OrderInfo IikoCard51Info { get; set; }
        public IReadOnlyList<IDiscountItem> Discounts { get; set; }
        public IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts { get; set; }
        public IReadOnlyList<Guid> CustomerIds { get; set; }
        public IReadOnlyList<IOrderGuestItem> Guests { get; set; }
        public IPriceCategory PriceCategory { get; set; }
        public IOrderType OrderType { get; set; }
        public IUser Cashier { get; set; }
        public IUser Waiter { get; set; }
        public IReadOnlyList<IPaymentItem> Payments { get; set; }
        public IReadOnlyList<IPaymentItem> Donations { get; set; }
        public IReadOnlyList<ITable> Tables { get; set; }
        public IReadOnlyList<IOrderCombo> Combos { get; set; }
        public IReadOnlyList<IOrderRootItem> Items { get; set; }
        /// <summary>
        /// These five properties get no value in the constructor. Phone, BillCode and Client start
        /// null, IsBonusesSpend starts false, and PaymentLimit starts at its type's default.
        /// </summary>
        public string Phone { get; set; }
        public string BillCode { get; set; }
        public bool IsBonusesSpend { get; set; }
        public IClient Client { get; set; }
        public PaymentLimit PaymentLimit { get; set; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
