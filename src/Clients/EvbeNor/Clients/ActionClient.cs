/*
 * Keeps a WebSocket session to the server's plugin monitor channel. Connecting sets TLS 1.2, the
 * auth token and an origin taken from the base URI, and opening the socket subscribes to the
 * channel. A background loop started by Connect calls Connect again every ten seconds while the
 * socket is down, until Disconnect clears the shared _reconnect flag. Incoming text goes from
 * OnMessage to HandlerCommand, which rewrites the payload, deserializes it and pushes it into one
 * of six Subjects for subscribers. Outgoing replies are built by SendAction and SendException as a
 * message command whose identifier and data are themselves JSON strings, and Send then serializes
 * the whole command again.
 */
using System;
using Awesome.ActionCable;
using Awesome.ActionCable.Events;
using Awesome.ActionCable.Models;
using Clients.EvbeNor.Interfaces;
using Newtonsoft.Json;
using Serilog;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Clients.EvbeNor.Clients
{
    /// <summary>
    /// Websocket-клиент
    /// </summary>
    public class ActionClient : IActionClient
    {
        /// <summary>
        /// These values are matched against the incoming type field or context command in
        /// HandlerCommand, and check_in and bonuses_spend are also sent back as the action names of
        /// replies.
        /// </summary>
        private const string PingCommandName = "ping";
        private const string WelcomeCommandName = "welcome";
        private const string ConfirmSubscriptionCommandName = "confirm_subscription";
        private const string UpdatePosPropertiesCommandName = "update_pos_data";
        private const string CheckInCommandName = "check_in";
        private const string BonusesSpendCommandName = "bonuses_spend";
        private const string MessageCommandName = "message";
        /// <summary>
        /// The same channel name is used for the subscribe command sent on open and in the
        /// identifier of every outgoing message, so replies go to the subscribed channel.
        /// </summary>
        private const string PluginMonitorChannelName = "PluginMonitorChannel";
        private readonly ILogger _logger;
        private readonly IWebSocket _webSocket;
        private readonly IEvbeNorSettings _settings;

        /// <summary>
        /// The first OnReconnect run sets this flag and Disconnect clears it. It both ends the loop
        /// and makes extra OnReconnect tasks queued by Connect return instead of starting a second
        /// loop.
        /// </summary>
        private bool _reconnect;

		/// <summary>
		/// HandlerCommand feeds these Subjects. They are created once in the constructor and never
		/// completed here, so subscriptions outlive reconnects of the same socket.
		/// </summary>
		public Subject<CommandObject> OnPing { get; private set; }
		public Subject<CommandObject> OnWelcome { get; private set; }
		public Subject<CommandObject> OnConfirmSubscription { get; private set; }

		public Subject<DataObject> OnUpdatePosProperties { get; private set; }

		/// <summary>
		/// The tuple holds the transaction id, the order id from the command args and the guest
		/// phone. OnBonusesSpend carries only the first two.
		/// </summary>
		public Subject<(Guid transactionId, Guid orderId, string guestPhone)> OnCheckIn { get; private set; }
		public Subject<(Guid transactionId, Guid orderId)> OnBonusesSpend { get; private set; }
        
        /// <summary>
        /// This is the pause between reconnect checks. While the socket is alive the loop also
        /// waits three more of these, so each cycle is 10 s plus 30 s.
        /// </summary>
        private TimeSpan _reconnectTimeout = TimeSpan.FromSeconds(10);

        public ActionClient(ILogger logger, IWebSocket webSocket, IEvbeNorSettings settings)
		{
            _logger = logger;
            _webSocket = webSocket;
            _settings = settings;

            OnPing = new Subject<CommandObject>();
			OnWelcome = new Subject<CommandObject>();
			OnConfirmSubscription = new Subject<CommandObject>();

			OnUpdatePosProperties = new Subject<DataObject>();

			OnCheckIn = new Subject<(Guid transactionId, Guid orderId, string guestPhone)>();
			OnBonusesSpend = new Subject<(Guid transactionId, Guid orderId)>();

			// Handlers are attached once here, so repeated Connect calls on the same socket never
			// add duplicate handlers.
			_webSocket.OnMessage += OnMessage;
            _webSocket.OnClose += OnClose;
            _webSocket.OnError += OnError;
            _webSocket.OnOpen += OnOpen;
        }

        /// <summary>
        /// Подключиться
        /// </summary>
        public void Connect()
        {
            try
            {
                // When the socket is already connected, only a log line is written and no
                // reconnect task is started.
                if (_webSocket.IsAlive)
                {
                    _logger.Information("WebSocket already connect:\nURL:'{Url}'\nOrigin:'{Origin}'",
                                        _webSocket.Url, _webSocket.Origin);
                }
                else
                {
                    _webSocket.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;
                    _webSocket.Token = _settings.AuthToken;
                    // The origin keeps the scheme, host and port of BaseUri with the path emptied,
                    // so a base URI that includes an API path yields just the server root.
                    var uri = new UriBuilder(_settings.BaseUri) { Path = "" };
                    _webSocket.Origin = uri.Uri.AbsoluteUri;
                    _webSocket.ResetRetryCountForConnect();
                    _webSocket.Connect();

                    // Connect returns whether or not the handshake worked. Either way the
                    // reconnect task below is started, so a failed first attempt is retried ten
                    // seconds later.
                    if (_webSocket.IsAlive)
                    {
                        _logger.Information("WebSocket connect:\nURL:'{Url}'\nOrigin:'{Origin}'",
                                            _webSocket.Url, _webSocket.Origin);
                    }
                    else
                    {
                        _logger.Information("WebSocket not connect.");
                    }

                    // If a loop is already running, OnReconnect sees _reconnect set and returns at
                    // once instead of starting another loop.
                    Task.Run(OnReconnect);
                }
            }
            catch (Exception e)
            {
                // An exception skips the Task.Run above, so after a failed attempt retries happen
                // only if a reconnect loop was already running.
                _logger.Error(e, "WebSocket connect error: {ErrorMessage}", e.Message);
                _webSocket.Close();
            }
        }

        /// <summary>
        /// Отключиться
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // The flag is cleared before closing, so at its next wake-up the reconnect loop
                // neither calls Connect nor goes round again.
                _reconnect = false;

                _webSocket.Close();
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Отправить информацию о совершении продажи при помощи бонусов
        /// </summary>
        /// <param name="transactionId">Идентификатор транзакции</param>
        public void SendBonusesSpendInfo(Guid transactionId)
        {
            // A bonus spend reply carries no data except the transaction_id that SendAction adds.
            var args = new Dictionary<string, object>();

            SendAction(BonusesSpendCommandName, transactionId, args);
        }

        /// <summary>
        /// Отправить информацию об ошибке при операции - списание бонусных баллов
        /// </summary>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="exception">Исключение</param>
        public void SendBonusesSpendException(Guid transactionId, Exception exception)
        {
            SendException(BonusesSpendCommandName, transactionId, exception);
        }

        /// <summary>
        /// Отправить информацию о совершении транзакции
        /// </summary>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="maxSum">Максимальная сумма счета</param>
        public void SendCheckInInfo(Guid transactionId, decimal maxSum)
        {
            // For example, maxSum 500 gives args {"payment_limit":{"max":500,"min":0}}, and
            // SendAction then adds transaction_id beside payment_limit.
            var args = new Dictionary<string, object>
            {
                {"payment_limit", new Dictionary<string, decimal>
                {
                    {"max", maxSum},
                    {"min", decimal.Zero}
                } }
            };

            SendAction(CheckInCommandName, transactionId, args);
        }

        /// <summary>
        /// Отправить информацию о ошибке при операции - завершение заказа
        /// </summary>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="exception">Исключение</param>
        public void SendCheckInException(Guid transactionId, Exception exception)
        {
            SendException(CheckInCommandName, transactionId, exception);
        }

        /// <summary>
        /// Отправить информацию о выполнении команды
        /// </summary>
        /// <param name="actionName">Наименование команды</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="args">Доп. данные</param>
        public void SendAction(string actionName, Guid transactionId, Dictionary<string, object> args)
        {
            // This adds to the caller's dictionary. A dictionary that already has a transaction_id
            // key makes Add throw ArgumentException, so one args instance cannot be sent twice.
            args.Add("transaction_id", transactionId);
            var dataMessage = new Dictionary<string, object>
            {
                {"action", actionName},
                {"args", args}
            };
            var identifier = new Dictionary<string, string>
            {
                {"channel", PluginMonitorChannelName}
            };
            // The identifier and data are serialized to strings before they go into commandFull,
            // so in the final message they appear as escaped JSON strings, not nested objects.
            var identifierJson = JsonConvert.SerializeObject(identifier);

            var dataMessageJson = JsonConvert.SerializeObject(dataMessage);

            var commandFull = new Dictionary<string, string>
            {
                {"command", MessageCommandName},
                {"identifier", identifierJson},
                {"data", dataMessageJson}
            };

            Send(commandFull);
        }

        /// <summary>
        /// Отправить информацию об ошибке
        /// </summary>
        /// <param name="actionName">Наименование команды</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="exception">Исключение</param>
        public void SendException(string actionName, Guid transactionId, Exception exception)
        {
            var args = new Dictionary<string, object>
            {
                {"transaction_id", transactionId}
            };

            // Unlike SendAction, the error fields error_code (from the exception's HResult) and
            // error_message sit at the top of data beside action, while args holds only the
            // transaction id.
            var dataMessage = new Dictionary<string, object>
            {
                {"action", actionName},
                {"error_code", exception.HResult},
                {"error_message", exception.Message},
                {"args", args}
            };
            var identifier = new Dictionary<string, string>
            {
                {"channel", PluginMonitorChannelName}
            };
            var identifierJson = JsonConvert.SerializeObject(identifier);

            var dataMessageJson = JsonConvert.SerializeObject(dataMessage);
            var commandFull = new Dictionary<string, string>
            {
                {"command", MessageCommandName},
                {"identifier", identifierJson},
                {"data", dataMessageJson}
            };

            Send(commandFull);
        }

        /// <summary>
        /// Отправить сообщение
        /// </summary>
        /// <param name="msg">Сообщение</param>
        public void Send(object msg)
        {
            // Every command here is a dictionary, so it becomes a JSON object with the dictionary
            // keys as property names.
            Send(JsonConvert.SerializeObject(msg));
        }

        /// <summary>
        /// Отправить строку
        /// </summary>
        /// <param name="msg">Строка</param>
        public void Send(string msg)
        {
            if (_webSocket != null)
            {
                // Every outgoing message is logged with its full content before it is written to
                // the socket.
                _logger.Information("Send WS-message: {Msg}", msg);
                _webSocket.Send(msg);
            }
            else
            {
                _logger.Warning("WS-message not send: {Msg}", msg);
            }
        }

        /// <summary>
        /// Подписаться на канал
        /// </summary>
        /// <param name="name">Наименование канала</param>
        private void SubscribeOnChannel(string name)
        {
			var identifier = new Dictionary<string, string>
			{
				{"channel", name}
			};

			var identifierJson = JsonConvert.SerializeObject(identifier);

			// Once Send serializes it, this becomes
			// {"command":"subscribe","identifier":"{\"channel\":\"PluginMonitorChannel\"}"}.
			var command = new Dictionary<string, string>
			{
				{"command", "subscribe"},
				{"identifier", identifierJson}
			};

			Send(command);
        }

		/// <summary>
		/// Обработать команду
		/// </summary>
		/// <param name="data">Входящие данные</param>
		private void HandlerCommand(string data)
        {
            try
            {
				// This has to run before deserializing, because CommandObject reads the nested
				// payload from a context key and the server's message key must be renamed first.
				data = ClearRawData(data);

				// This is a plain substring test on the whole payload, so any message containing
				// get_orders anywhere, even inside a value, is dropped.
				if (data.Contains("get_orders"))
				{
					_logger.Information("Команда была намеренно проигнорирована. {Data}", data);
					return;
				}
				
				// Dispatch tries three payload shapes in turn, and each returns on a match. In the
				// first two, a NullReferenceException (such as from a null command or a missing
				// Context) is swallowed so the next shape is tried.
				var command = JsonConvert.DeserializeObject<CommandObject>(data);
				try
				{
					// The first shape covers protocol-level messages, which are recognised by the
					// top-level type field alone.
					switch (command.Type)
					{
						case PingCommandName:
							OnPing.OnNext(command);
							return;
						case WelcomeCommandName:
							OnWelcome.OnNext(command);
							return;
						case ConfirmSubscriptionCommandName:
							_logger.Information("WebSocket confirm subscription.");
							OnConfirmSubscription.OnNext(command);
							return;
						default:
							break;
					}
				}
				catch (NullReferenceException)
				{
				}
				catch (Exception e)
				{
					_logger.Error(e, "Other command error. {@Data}", data);
				}

				try
				{
					// In the second shape the command sits in Context.Content. Only
					// update_pos_data is handled, and any other value falls through to the third
					// shape without logging.
					var context = command.Context.Content.Command;
					var contextData = command.Context.Content.Data;
					switch (context)
					{
						case UpdatePosPropertiesCommandName:
							OnUpdatePosProperties.OnNext(contextData);
							return;
					}
				}
				catch (NullReferenceException)
				{
				}
				catch (Exception e)
				{
					_logger.Error(e, "Other command error. {@Data}", data);
				}

				try
				{
					// In the third shape Context.Data is itself a JSON string, so it is
					// deserialized a second time into DataObject to read the transaction id and
					// args.
					var contextCommand = command.Context.Command;
					var commandData = command.Context.Data;
					var dataObject = JsonConvert.DeserializeObject<DataObject>(commandData);
					Serilog.Log.Information("Get WS-command {Command} : {@Data}", contextCommand, data);

					switch (contextCommand)
					{
						case CheckInCommandName:
							OnCheckIn.OnNext((dataObject.TransactionId, dataObject.Args.OrderIikoId, dataObject.Args.GuestPhone));
							return;
						case BonusesSpendCommandName:
							OnBonusesSpend.OnNext((dataObject.TransactionId, dataObject.Args.OrderIikoId));
							return;
						default:
							// Reaching here means none of the three shapes matched a known
							// command.
							_logger.Warning("Unknown command: {Data}", commandData);
							break;
					}
				}
				catch (Exception e)
				{
					_logger.Error(e, "Other command error. {@Data}", data);
				}
			}
			catch (Exception e)
            {
                // This outer catch covers ClearRawData, the get_orders test and the first
                // deserialization, for example a null data string or malformed JSON.
                _logger.Error(e, "Other command error. {@Data}", data);
            }
        }

        /// <summary>
        /// При получении сообщения
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Событие</param>
        private void OnMessage(object sender, MessageEventArgs e)
        {
            // Subject subscribers run synchronously inside this call, on the thread that raised
            // the socket event.
            HandlerCommand(e.Data);
        }

        /// <summary>
        /// При закрытии соединения
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Событие</param>
        private void OnClose(object sender, CloseEventArgs e)
        {
            // 1006 is the WebSocket code for an abnormal closure with no close frame, as when the
            // link drops. Such closes are not logged, and the reconnect loop deals with them.
            if (e.Code != 1006)
            {
                _logger.Information("WebSocket close:\nReason:{Reason}\nCode:{Code}", e.Reason, e.Code);
            }
        }

        /// <summary>
        /// При ошибке
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Событие</param>
        private void OnError(object sender, ErrorEventArgs e)
        {
            _logger.Error(e.Exception, "WebSocket. OnError: {Message}", e.Message);
        }

        /// <summary>
        /// При открытии соединения
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Событие</param>
        private void OnOpen(object sender, EventArgs e)
        {
            _logger.Information("WebSocket open connection.");

            // This runs on every open, reconnects included, so the channel subscription is renewed
            // each time the connection comes back.
            SubscribeOnChannel(PluginMonitorChannelName);
        }

        /// <summary>
        /// При переподключении
        /// </summary>
        private void OnReconnect()
        {
            // Only the first caller enters the loop. Later calls from Connect's Task.Run find the
            // flag set and return.
            if (!_reconnect)
            {
                _reconnect = true;

                while (_reconnect)
                {
                    Thread.Sleep(_reconnectTimeout);
                    // The flag is checked again after sleeping, so a Disconnect during the sleep
                    // stops any further reconnect.
                    if (_reconnect && !_webSocket.IsAlive)
                    {
                        _logger.Information("WebSocket reconnect.");

                        // Connect queues another OnReconnect, which returns at once because
                        // _reconnect is already true.
                        Connect();
                    }
                    else
                    {
                        // The socket is alive or reconnecting was switched off, so the loop waits
                        // three more intervals (30 s) before testing its condition again.
                        Thread.Sleep(_reconnectTimeout.Add(_reconnectTimeout).Add(_reconnectTimeout));
                    }
                }
            }
        }

        /// <summary>
        /// Очистить данные
        /// </summary>
        private string ClearRawData(string data)
        {
            // Заменён на 'context' так как немного странно указывать в плагине, что общее сообщение посылается в одном параметре с контекстом
            return data.Replace("\"message\":{", "\"context\":{").Replace("\"message\": {", "\"context\": {");
        }
    }
}
