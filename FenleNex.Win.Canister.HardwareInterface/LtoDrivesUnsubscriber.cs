/*
 * Disposable handle pairing one ILtoDrive observer with a shared observer list. Disposing removes
 * that observer from the list, and does nothing if it is no longer there.
 */
using FenleNex.Win.Canister.HardwareInterface.Interfaces;
using System;
using System.Collections.Generic;

namespace FenleNex.Win.Canister.HardwareInterface
{
    public class LtoDrivesUnsubscriber : IDisposable
    {
        private readonly IObserver<ILtoDrive> _observer;
        private readonly List<IObserver<ILtoDrive>> _observers;

        public LtoDrivesUnsubscriber(List<IObserver<ILtoDrive>> observers, IObserver<ILtoDrive> observer)
        {
            _observers = observers;
            _observer = observer;
        }

        public void Dispose()
        {
            if (_observers.Contains(_observer))
                _observers.Remove(_observer);
        }
    }
}
