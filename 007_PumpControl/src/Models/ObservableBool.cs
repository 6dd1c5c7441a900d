/*
 * Wraps one bool so data bindings can watch it, raising PropertyChanged when Value changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PumpControl.Models;

public class ObservableBool : INotifyPropertyChanged
{
    bool _value = false;
    public event PropertyChangedEventHandler? PropertyChanged;
    public bool Value
    {
        get => _value;
        set
        {
            // Assigning the current value returns early, so no event fires.
            if (_value == value) return;
            _value = value;
            OnPropertyChanged();
        }
    }
    void OnPropertyChanged([CallerMemberName]string name = "") => this.PropertyChanged?.Invoke(this, new (name));
}
