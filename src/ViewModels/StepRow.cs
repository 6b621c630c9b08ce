/*
 * One named row in a step list whose Number can be reassigned during renumbering. Name is fixed at
 * construction, and only a real change of Number raises PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace InsightPy.ViewModels;

/// <summary>ステップの 1 行。番号が変わったときだけ通知する。</summary>
public sealed class StepRow : INotifyPropertyChanged
{
    private int _number;

    public StepRow(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public int Number
    {
        get => _number;
        set
        {
            // Setting the same number raises no event.
            if (_number == value) return;
            _number = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Number)));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public override string ToString() => Name;
}
