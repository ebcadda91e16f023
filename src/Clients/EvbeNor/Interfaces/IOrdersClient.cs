using Clients.EvbeNor.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using RestSharp;

namespace Clients.EvbeNor.Interfaces
{
    /// <summary>
    /// SetOrder accepts either an IOrder or an already serialized JSON string. DeleteOrder returns
    /// the raw RestResponse instead of a parsed model, so callers check its status themselves. The
    /// nullable quietSync and trackDiscrepancy flags default to null, so callers may leave them
    /// out.
    /// </summary>
    public interface IOrdersClient
    {
        /// <summary>
        /// Установить лимит на списание бонусов по заказу.
        /// </summary>
        /// <param name="orderId">ID заказа</param>
        /// <param name="maxSum">Лимит</param>
        SetBonusLimitResponse SetBonusLimit(Guid orderId, decimal maxSum);

        /// <summary>
        /// Отправить телефон гостя по заказу
        /// </summary>
        /// <param name="orderId">ID заказа</param>
        /// <param name="phone">Телефон гостя</param>
        SetGuestResponse SetGuest(Guid orderId, string phone);

        /// <summary>
        /// Отправить заказ
        /// </summary>
        /// <param name="order">Информация о заказе</param>
        SetOrderResponse SetOrder(IOrder order);
		
		/// <summary>
        /// Отправить заказ
        /// </summary>
        /// <param name="orderJson">Информация о заказе в JSON формате</param>
        SetOrderResponse SetOrder(string orderJson);

        /// <summary>
        /// Удалить заказ на сервере, ассоциированный с этим заказом в программе лояльности.
        /// </summary>
        /// <param name="iikoOrderId">ID заказа.</param>
        RestResponse DeleteOrder(Guid iikoOrderId);

		/// <summary>
		/// Разделяет заказы на группы и отправляет на сервер
		/// </summary>
		void SetOrderGroups(IEnumerable<IOrder> orders, IOperationService operationService, bool? quietSync = null, bool? trackDiscrepancy = null);

		/// <summary>
		/// Отправить пачку заказов
		/// </summary>
		/// <param name="orders">Заказы</param>
		/// <param name="operationService">Сервис для определения телефонного номера гостя в случае если он не указан в заказе</param>
		SetOrdersResponse SetOrders(IEnumerable<IOrder> orders, IOperationService operationService, bool? quietSync = null, bool? trackDiscrepancy = null);
    }
}
