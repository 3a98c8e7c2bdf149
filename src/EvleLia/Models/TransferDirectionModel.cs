using EvleLia.Helper;
using PelmerexLink.Models;

namespace EvleLia.Models;

/// <summary>
/// One direction (upload or download) of a project's row: the pending bytes, the bytes of the
/// running transfer, and the state of its button.
/// </summary>
public class TransferDirectionModel : ObservableModel
{
    #region Fields

    private long _amount;
    private long _transferAmount;
    private bool _enabled = true;
    private Style? _buttonStyle;

    #endregion

    #region Constructors

    public TransferDirectionModel(long amount, Style? buttonStyle)
    {
        _amount = amount;
        _buttonStyle = buttonStyle;
    }

    #endregion

    #region Properties

    /// <summary>
    /// The bytes waiting to be transferred.
    /// </summary>
    public long Amount => _amount;

    /// <summary>
    /// The bytes of the transfer that runs now; 0 when none runs in this direction.
    /// </summary>
    public long TransferAmount => _transferAmount;

    public string SizeDisplay => SizeFormatter.FormatByteAmount(_transferAmount > 0 ? _transferAmount : _amount);

    public bool Enabled { get => _enabled; set => SetProperty(ref _enabled, value); }

    public Style? ButtonStyle { get => _buttonStyle; set => SetProperty(ref _buttonStyle, value); }

    #endregion

    #region Methods

    public void SetAmount(long amount)
    {
        SetProperty(ref _amount, amount, nameof(Amount));
        OnPropertyChanged(nameof(SizeDisplay));
    }

    public void SetTransferAmount(long transferAmount)
    {
        SetProperty(ref _transferAmount, transferAmount, nameof(TransferAmount));
        OnPropertyChanged(nameof(SizeDisplay));
    }

    public void SetCriticalErrorStatus(bool criticalError)
    {
        if (criticalError)
        {
            Enabled = false;
        }
    }

    #endregion
}
