/*
 * Holds a PIN entry of at most maxLength characters and keeps bindings in step with it. Every
 * change, whether from Add, Delete or a direct set, goes through the Value setter. The setter
 * truncates the value, raises notifications on this object and optionally on a parent view model,
 * then schedules validation. SetValidation supplies the check and the command to run when it
 * passes; until it is called, no validation happens.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Torlelia.Dorlavan.Core
{
    public class PincodeModel : MvxNotifyPropertyChanged
    {
        private int _maxLength = 5;

        /// <summary>
        /// Set only through SetValidation and SetPropertyChangedOnParentViewModel; each call
        /// replaces the earlier value.
        /// </summary>
        private Func<PincodeModel, bool> _validationMethod = null;
        private IMvxCommand _onSuccessCommand = null;
        private Action _valueChangedAction = null;

        private string _value = string.Empty;

        public PincodeModel(int maxLength = 5)
        {
            _maxLength = maxLength;
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Excess input is cut rather than rejected: with length 5, adding a sixth digit to
                // "12345" yields "12345" again, yet notifications and validation still run.
                if (value != null && value.Length > _maxLength)
                    value = value.Substring(0, _maxLength);

                _value = value;

                // Announces all properties, because IsFilled and the field flags are computed from
                // the value and raise no notifications of their own.
                RaiseAllPropertiesChanged();
                _valueChangedAction?.Invoke();

                HandleValidation();
            }
        }

        /// <summary>
        /// Because this is async void, the setter returns at the await. About 15 ms later the
        /// validator reads the value current at that time, and each set schedules its own check.
        /// </summary>
        private async void HandleValidation()
        {
            if (_validationMethod != null)
            {
                await Task.Delay(15);

                if (_validationMethod(this))
                {
                    _onSuccessCommand?.Execute();
                }
            }
        }

        public void SetValidation(Func<PincodeModel, bool> validationMethod, IMvxCommand onSuccessCommand)
        {
            _validationMethod = validationMethod;
            _onSuccessCommand = onSuccessCommand;
        }

        /// <summary>
        /// Builds the callback that makes the parent view model raise PropertyChanged for the
        /// property named by the expression, so that property refreshes on every value change.
        /// </summary>
        public void SetPropertyChangedOnParentViewModel<T, T2>(T viewmodel, Expression<Func<T2>> property) where T : MvxNotifyPropertyChanged
        {
            _valueChangedAction = () =>
            {
                viewmodel.RaisePropertyChanged(viewmodel.GetPropertyNameFromExpression(property));
            };
        }

        public void Delete()
        {
            if (Value.Length > 0)
                Value = Value.Substring(0, Value.Length - 1);
        }

        public void Add(string character)
        {
            if (!string.IsNullOrEmpty(character))
                Value += character;
        }

        public bool IsFilled => _value.Length == _maxLength;

        /// <summary>
        /// There are five fixed flags regardless of maxLength; for the value "123", fields 1 to 3
        /// are true and fields 4 and 5 are false.
        /// </summary>
        public bool Field1Filled => FieldFilled(1);
        public bool Field2Filled => FieldFilled(2);
        public bool Field3Filled => FieldFilled(3);
        public bool Field4Filled => FieldFilled(4);
        public bool Field5Filled => FieldFilled(5);

        public bool FieldFilled(int fieldIndex)
        {
            return _value.Length >= fieldIndex;
        }

        public static bool operator ==(PincodeModel a, PincodeModel b)
        {
            // Two nulls or the same instance compare equal; otherwise two models are equal when
            // their Value strings are equal.
            if (ReferenceEquals(a, b))
                return true;

            if (((object)a == null) || ((object)b == null))
                return false;

            return a.Value == b.Value;
        }

        public static bool operator !=(PincodeModel a, PincodeModel b)
        {
            return !(a == b);
        }
    }
}
