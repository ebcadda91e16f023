using System;
using RestSharp;
using Serilog;

namespace Clients.General.Extensions
{
    /// <summary>
    /// Выполнение запросов с записью ошибок в лог
    /// </summary>
    public static class RestClientExtensions
    {
        /// <summary>
        /// Выполнить запрос и получить десериализованный ответ
        /// </summary>
        /// <param name="client">Http-клиент</param>
        /// <param name="request">Запрос</param>
        /// <param name="logger">Логгер для неудачных запросов</param>
        public static RestResponse<T> Execute<T>(this RestClient client, RestRequest request, ILogger logger)
        {
            var response = RestClientSyncExtensions.Execute<T>(client, request);
            LogFailure(response, request, logger);
            return response;
        }

        /// <summary>
        /// Выполнить запрос
        /// </summary>
        /// <param name="client">Http-клиент</param>
        /// <param name="request">Запрос</param>
        /// <param name="logger">Логгер для неудачных запросов</param>
        public static RestResponse Execute(this RestClient client, RestRequest request, ILogger logger)
        {
            var response = client.Execute(request);
            LogFailure(response, request, logger);
            return response;
        }

        /// <summary>
        /// Выполнить запрос без выброса исключений: исключение превращается в неудачный ответ
        /// </summary>
        /// <param name="client">Http-клиент</param>
        /// <param name="request">Запрос</param>
        /// <param name="logger">Логгер для неудачных запросов</param>
        public static RestResponse<T> SafeExecute<T>(this RestClient client, RestRequest request, ILogger logger)
        {
            try
            {
                return client.Execute<T>(request, logger);
            }
            catch (Exception e)
            {
                logger.Error(e, "Запрос {Resource} не выполнен: {ErrorMessage}", request.Resource, e.Message);
                return new RestResponse<T>
                {
                    Request = request,
                    ResponseStatus = ResponseStatus.Error,
                    ErrorMessage = e.Message,
                    ErrorException = e
                };
            }
        }

        private static void LogFailure(RestResponse response, RestRequest request, ILogger logger)
        {
            if (!response.IsSuccessful)
            {
                logger.Error(response.ErrorException, "Запрос {Resource} не выполнен. Статус: {StatusCode}. Ошибка: {ErrorMessage}",
                             request.Resource, response.StatusCode, response.ErrorMessage);
            }
        }
    }
}
