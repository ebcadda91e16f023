/*
 * Sends point-of-sale orders and related data to a loyalty server through the RestClient and
 * Logger provided by the base class. A single order is serialized to JSON and posted. A batch goes
 * through SetOrderGroups, which splits it into chunks of at most 99 and calls SetOrders for each
 * chunk. SetOrders attaches a guest phone for each order, taken from the order's client or looked
 * up through the operation service. Most calls catch exceptions and return them as an error list
 * in the response object; the size check in SetOrders is the one exception that reaches the
 * caller.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Clients.EvbeNor.Interfaces;
using Clients.EvbeNor.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using Clients.General.Extensions;

namespace Clients.EvbeNor.Clients
{
    public class OrdersClient : EvbeNorClientBase, IOrdersClient
    {
        private const string ApiOrdersPath = "api/v1/plugins/orders";
        private const string ApiBulkOrdersPath = "api/v2/plugins/bulk_orders";
        
        private const string ApiGuestPath = "api/v1/plugins/orders/{0}/guest";
        
        private const string ApiDeleteOrderPath = "api/v1/plugins/orders/{0}/status_delete";

        /// <summary>
        /// Serializer settings shared by SetOrder and GetPhoneFromOrder. Output is compact and
        /// omits nulls, and reference loops are skipped rather than raising, so order graphs with
        /// back-references can still be serialized.
        /// </summary>
        private readonly JsonSerializerSettings _setting;

        public OrdersClient(ILogger logger, IEvbeNorSettings settings) : base(logger, settings)
        {
            _setting = new JsonSerializerSettings
            {
                Formatting = Formatting.None,
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };
        }

        /// <summary>
        /// Отправить заказ
        /// </summary>
        /// <param name="order">Информация о заказе</param>
        public SetOrderResponse SetOrder(IOrder order)
        {
            return SetOrder(JsonConvert.SerializeObject(order, _setting));
        }

		/// <summary>
        /// Отправить заказ
        /// </summary>
        /// <param name="orderJson">Информация о заказе в JSON формате</param>
        public SetOrderResponse SetOrder(string orderJson)
        {
            try
            {
                // Only "\n" is stripped from the JSON before posting; "\r" characters are kept.
                var request = new RestRequest(ApiOrdersPath, Method.Post).AddStringBody(orderJson.Replace("\n", ""), DataFormat.Json);

                var response = RestClient.Execute<SetOrderResponse>(request);

                // Every failure branch logs the whole order body at Information level. Only the
                // last branch reports success.
                if (response == null)
                {
                    Logger.Information("Не удалось отправить заказ. Заказ: {OrderBody}", orderJson);
                }
                else if (!response.IsSuccessful)
                {
                    Logger.Information("Не удалось отправить заказ. Заказ: {OrderBody}", orderJson);
                }
                else if (response.Data == null)
                {
                    Logger.Information("Не удалось отправить заказ. Заказ: {OrderBody}", orderJson);
                }
                else if (!response.Data.IsSuccess)
                {
                    Logger.Information("Не удалось отправить заказ. Заказ: {OrderBody}", orderJson);
                }
                else
                {
                    Logger.Information("Отправка заказа прошла успешно.");
                }

                // When the server returns no readable body, the result has IsSuccess false and an
                // empty error list. The HTTP status code is still carried over.
                return new SetOrderResponse
                {
                    IsSuccess = response.Data?.IsSuccess ?? false,
                    StatusCode = response.StatusCode,
                    Errors = response.Data?.Errors ?? new List<string>().AsReadOnly()
                };
            }
            catch (Exception ex)
            {
                // On an exception, StatusCode is left at its default value and the only error is
                // the exception message.
                return new SetOrderResponse
                {
                    IsSuccess = false,
                    Errors = new List<string> { ex.Message }.AsReadOnly()
                };
            }
        }

		public void SetOrderGroups(IEnumerable<IOrder> orders, IOperationService operationService, bool? quietSync = null, bool? trackDiscrepancy = null)
        {
            try
            {
                // Each order's index divided by 99 gives its chunk key. For example, 250 orders
                // get keys 0, 1 and 2, giving chunks of 99, 99 and 52 that are sent one after
                // another. The results returned by SetOrders are discarded.
                orders.Select((value, index) => new { Key = index / 99, Value = value })
                    .GroupBy(x => x.Key, x => x.Value, (k, g) => g.ToArray())
                    .ToList()
                    .ForEach(delegate(IOrder[] group)
                    {
                        SetOrders(group, operationService, quietSync, trackDiscrepancy);
                    });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "При групповой отправке заказов произошла ошибка: {ErrorMessage}", ex.Message);
            }
        }

		public SetOrdersResponse SetOrders(IEnumerable<IOrder> orders, IOperationService operationService, bool? quietSync = null, bool? trackDiscrepancy = null)
		{
			// Count() enumerates the sequence once here, and it is enumerated again below. The
			// limit matches the chunk size in SetOrderGroups. The exception is thrown outside the
			// try block, so it reaches the caller.
			if (orders.Count() > 99)
			{
				throw new ArgumentException("Разовая отправка заказов количеством более 99 штук не доступна.");
			}

			try
			{
				// Pairs each order Id with its resolved phone. Orders whose phone is null or empty
				// are dropped, so order_phones can be shorter than orders.
				var clientPhones = orders
					.Select(order => new
					{
						phone                = GetPhoneFromOrder(order, operationService),
						id_order_withn_phone = order.Id
					})
					.Where(i => !string.IsNullOrEmpty(i.phone)).ToList();

				var request = new RestRequest(ApiBulkOrdersPath, Method.Post).AddJsonBody(new
				{
					quiet_sync        = quietSync,
					track_discrepancy = trackDiscrepancy,
					orders            = orders,
					order_phones      = clientPhones
				}, "application/json");

				var response = RestClient.Execute<SetOrdersResponse>(request, Logger);
				// If no body was deserialized, the response holds a single error: the transport
				// exception's message, which may be null.
				var result = response.Data ?? new SetOrdersResponse { Errors = new List<string> { response.ErrorException?.Message }.AsReadOnly() };

				// Success is logged only when both the HTTP call and the server's own flag
				// succeed. The log includes only each order's Id and Number.
				if (response.IsSuccessful && result.IsSuccess)
				{
					Logger.Information("Групповая отправка прошла успешно. Отправлены слудующие заказы: {@Orders}", orders.Select(item => new { item.Id, item.Number }));
				}

				return result;
			}
			catch (Exception ex)
			{
				return new SetOrdersResponse { Errors = new List<string> { ex.Message }.AsReadOnly() };
			}
		}

        /// <summary>
        /// Отправить телефон гостя по заказу
        /// </summary>
        /// <param name="orderId">ID заказа</param>
        /// <param name="phone">Телефон гостя</param>
        public SetGuestResponse SetGuest(Guid orderId, string phone)
        {
            try
            {
                // A null, empty or whitespace phone skips the request and returns a "Phone is
                // null." error.
                if (!string.IsNullOrWhiteSpace(phone))
                {
                    // The order id is inserted into the route, and the phone is sent as a PATCH
                    // body.
                    var request = new RestRequest(string.Format(ApiGuestPath, orderId), Method.Patch)
                        .AddJsonBody(new { phone = phone }, "application/json");

                    var response = RestClient.Execute<SetGuestResponse>(request, Logger);
                    return response.Data ?? new SetGuestResponse { Errors = new List<string> { response.ErrorException?.Message }.AsReadOnly() };
                }

                return new SetGuestResponse { Errors = new List<string> { "Phone is null." }.AsReadOnly() };
            }
            catch (Exception ex)
            {
                return new SetGuestResponse { Errors = new List<string> { ex.Message }.AsReadOnly() };
            }
        }

        /// <summary>
        /// Установить лимит на списание бонусов по заказу.
        /// </summary>
        /// <param name="orderId">ID заказа</param>
        /// <param name="maxSum">Лимит</param>
        public SetBonusLimitResponse SetBonusLimit(Guid orderId, decimal maxSum)
        {
            try
            {
                // A zero or negative limit is rejected locally, without contacting the server.
                if (maxSum <= 0)
                {
                    return new SetBonusLimitResponse
                    {
                        Errors = new List<string> { "Max sum must be greater than zero" }.AsReadOnly()
                    };
                }

                var request = new RestRequest("api/v1/plugins/orders/max_sum", Method.Post)
                    .AddJsonBody(new { order_id = orderId, max_sum = maxSum }, "application/json");

                var response = RestClient.Execute<SetBonusLimitResponse>(request, Logger);
                return response.Data ?? new SetBonusLimitResponse { Errors = new List<string> { response.ErrorException?.Message }.AsReadOnly() };
            }
            catch (Exception ex)
            {
                return new SetBonusLimitResponse
                {
                    Errors = new List<string> { ex.Message }.AsReadOnly()
                };
            }
        }

        /// <summary>
        /// Удалить заказ на сервере, ассоциированный с этим заказом в программе лояльности.
        /// </summary>
        /// <param name="iikoOrderId">ID заказа.</param>
        public RestResponse DeleteOrder(Guid iikoOrderId)
        {
            try
            {
                // Sends a PATCH with no body to the order's status_delete route. The raw
                // RestResponse is returned, so the caller must check the status.
                var request = new RestRequest(string.Format(ApiDeleteOrderPath, iikoOrderId), Method.Patch);
                return RestClient.Execute(request, Logger);
            }
            catch (Exception ex)
            {
                // Exceptions are wrapped in a RestResponse, with the exception stored in
                // ErrorException and its message in ErrorMessage.
                return new RestResponse { ErrorException = ex, ErrorMessage = ex.Message };
            }
        }

        #region Private Methods

        private string GetPhoneFromOrder(IOrder order, IOperationService operationService)
        {
            // The order is serialized with the shared settings and then parsed back as a JObject,
            // so its fields can be read by name.
            return GetPhoneFromOrder(JsonConvert.SerializeObject(order, _setting), operationService);
        }

        private string GetPhoneFromOrder(string orderJson, IOperationService operationService)
        {
            try
            {
                var orderObject = JsonConvert.DeserializeObject<JObject>(orderJson);
                string phone = null;
                // When Client.Phones has entries, the phone is the Value of an entry marked
                // IsMain; if several are marked, the last one wins. If none is marked, phone stays
                // null and CustomerIds is not consulted.
                if (orderObject["Client"]?["Phones"]?.Any() == true)
                {
                    orderObject["Client"]?["Phones"]?.Where(i => i["IsMain"].ToObject<bool>()).ToList().ForEach(i => phone = i["Value"].ToString());
                }
                else if (orderObject["CustomerIds"]?.Any() == true)
                {
                    // Only the first customer id is looked up. If that client has no main phone,
                    // First throws, and the catch below turns this into null.
                    var clientId = orderObject["CustomerIds"].First().ToObject<Guid>();
                    phone = operationService.TryGetClientById(clientId)?.Phones?.First(e => e.IsMain).Value;
                }

                return phone;
            }
            catch (Exception)
            {
                // Any parse or lookup failure yields null, which leaves the order out of
                // order_phones.
                return null;
            }

        }

        #endregion Private Methods
    }
}
