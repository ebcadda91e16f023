/*
 * Contract for a two-way ActionCable connection. Rx subjects publish incoming events such as
 * check-in, bonus spending, pings and property updates. The methods connect, disconnect, and send
 * replies, including results or exceptions tied to a transaction id.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Awesome.ActionCable.Events;
using Awesome.ActionCable.Models;

namespace Clients.EvbeNor.Interfaces
{
    public interface IActionClient
    {
        /// <summary>
        /// Each subject both lets subscribers observe events and lets the implementation push them.
        /// </summary>
        Subject<(Guid transactionId, Guid orderId)> OnBonusesSpend { get;}
        Subject<(Guid transactionId, Guid orderId, string guestPhone)> OnCheckIn { get;}
        Subject<CommandObject> OnConfirmSubscription { get;}
        Subject<CommandObject> OnPing { get;}
        Subject<DataObject> OnUpdatePosProperties { get;}
        Subject<CommandObject> OnWelcome { get;}

        void Connect();

        void Disconnect();

        void Send(object msg);

        void Send(string msg);

        void SendException(string actionName, Guid transactionId, Exception exception);

        void SendAction( string actionName, Guid transactionId, Dictionary<string, object> args);

        void SendCheckInInfo(Guid transactionId, decimal maxSum);

        void SendCheckInException(Guid transactionId, Exception exception);

        void SendBonusesSpendInfo(Guid transactionId);

        void SendBonusesSpendException(Guid transactionId, Exception exception);
    }
}
