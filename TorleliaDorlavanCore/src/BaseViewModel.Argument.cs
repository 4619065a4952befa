/*
 * Adds a typed navigation argument: Prepare stores the incoming parameter in Argument for
 * subclasses to read.
 */
using MvvmCross.ViewModels;

namespace Torlelia.Dorlavan.Core
{
    public class BaseViewModel<Targument> : BaseViewModel, IMvxViewModel<Targument>
    {
        protected Targument Argument { get; set; }

        public virtual void Prepare(Targument parameter)
        {
            Argument = parameter;
        }
    }
}
