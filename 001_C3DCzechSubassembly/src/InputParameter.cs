/*
 * Holds one subassembly input value of type T, with the name it has in the corridor state's
 * parameter collections and a default. Setting Value stores the value and also writes it into the
 * matching collection of the CorridorState given at construction, so the field and the corridor
 * state stay in step. The implicit conversion lets the object be used directly as a T.
 */
using System;
using Autodesk.Civil.Runtime;

namespace C3DCzechSubassembly
{
    public class InputParameter<T>
    {
        private CorridorState _cs;
        private T _defaultValue;
        /// <summary>
        /// The constructor leaves this at default(T). It holds a real value only after Value is
        /// set, for example by SetToDefault.
        /// </summary>
        private T _paramValue;
        private string _atcName;

        /*pulic properties*/
        public T DefaultValue
        {
            get { return _defaultValue; }
        }


        public T Value
        {
            get { return _paramValue; }
            set { 
                _paramValue = value;
                WriteBackValue(value);
            }
        }

        public InputParameter(string atcName, T defaultValue,CorridorState cs)
        {
            _atcName = atcName;
            _defaultValue = defaultValue;
            _cs = cs;
        }

        public static implicit operator T(InputParameter<T> type)
        {
            return type._paramValue;
        }

        public void SetToDefault()
        {
            Value = _defaultValue;
        }

        private void WriteBackValue(T newValue)
        {
            ParamLongCollection oParamsLong = _cs.ParamsLong;
            ParamDoubleCollection oParamsDouble = _cs.ParamsDouble;
            ParamStringCollection oParamsString = _cs.ParamsString;

            IConvertible convertible = newValue as IConvertible;
            Type baseClass = typeof(T);
            TypeCode typeCode = Type.GetTypeCode(baseClass);

            // The Double, String and Int32 type codes pick ParamsDouble, ParamsString and
            // ParamsLong. An enum T reports its underlying type code. Any other type is written
            // nowhere.
            if (typeCode == TypeCode.Double)
            {
                double src = (double)convertible;
                oParamsDouble.Add(this._atcName, src);
            }
            if (typeCode == TypeCode.String)
            {
                string src = (string)convertible;
                oParamsString.Add(this._atcName, src);
            }
            if (typeCode == TypeCode.Int32)
            {
                int src = (int)convertible;
                oParamsLong.Add(this._atcName, src);
            }
        }
    }
}
