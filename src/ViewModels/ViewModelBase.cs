/*
 * Empty abstract base that adds nothing to the toolkit's ObservableObject.
 */
using System.Runtime.CompilerServices;

namespace RenteRix.ViewModels
{
    public abstract class ViewModelBase : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
    }
}
