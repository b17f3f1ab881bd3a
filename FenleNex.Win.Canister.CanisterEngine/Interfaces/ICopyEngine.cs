/*
 * Copy engine contract: an asynchronous ExecuteAsync, plus property-change notifications for
 * observers.
 */
using System.ComponentModel;

namespace FenleNex.Win.Canister.CanisterEngine.Interfaces;

public interface ICopyEngine : INotifyPropertyChanged
{
  Task ExecuteAsync();
}
