using System;
using System.Globalization;
using System.Windows.Data;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.CanisterEngine.Interfaces;
using FenleNex.Win.SharedDependencies.Utilities.Formatting;

namespace CanisterUI.Helpers.Converters
{
    /// <summary>
    /// Gives the current speed of a transfer (the first value): of its writing, or of its verification
    /// once that runs. The transfer does not announce speed changes, so the other values (its progress)
    /// only make the binding read it again.
    /// </summary>
    public class TransferSpeedConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is not ITransfer transfer)
            {
                return string.Empty;
            }

            long speed = transfer.TransferProcessState == TransferProcessState.VERIFICATION
                ? transfer.CurrentVerificationSpeed
                : transfer.CurrentWriteSpeed;
            return speed > 0 ? $"{speed.FormatAsExplorerFileSize()}/s" : string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
