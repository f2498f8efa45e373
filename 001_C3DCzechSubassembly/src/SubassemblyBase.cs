/*
 * Base for subassemblies. It finds, by reflection, each non-public instance field of type
 * InputParameter<> on the runtime type, and moves that field's value to or from the corridor
 * state's Long, Double and String parameter collections by its ATC name. GetInputParameters
 * publishes the defaults. Draw first reads the current values into the fields, then runs the
 * subclass's DrawImplement, and turns any exception into a corridor error record instead of
 * letting it escape. The field list is built once per instance, on first use by either path.
 */
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.Runtime;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace C3DCzechSubassembly
{
    public abstract class SubassemblyBase
    {

        /// <summary>
        /// Null until first needed. GetInputParameters and InitInputParameters share it, so the
        /// reflection scan runs once per instance.
        /// </summary>
        private List<FieldInfo> inputFieldList=null;

        /// <summary>
        /// Read when the instance is created, so it is the active document's corridor state at
        /// construction. Parameter reads, parameter writes and error records all go through it.
        /// </summary>
        protected Autodesk.Civil.Runtime.CorridorState ContextCorridorState = CivilApplication.ActiveDocument.CorridorState;

        public SubassemblyBase()
        {
            // The code structure is filled only once, guarded by its own flag, however many
            // subassemblies are created.
            if (!CodesSpecific.Codes.CodesStructureFilled)
            {
                CodesSpecific.FillCodeStructure();
            }
        }


        public virtual void GetOutputParameters()
        {
            
        }

        public virtual void GetLogicalNames()
        {

        }

        public void GetInputParameters()
        {
            if (inputFieldList == null)
            {
                inputFieldList = new List<FieldInfo>();
                //find all input parameter mapping
                InitializeInputParameterList();
            }

            ParamLongCollection paramsLong = this.ContextCorridorState.ParamsLong;
            ParamDoubleCollection paramsDouble = this.ContextCorridorState.ParamsDouble;
            ParamStringCollection paramsString = this.ContextCorridorState.ParamsString;

            foreach (var v in inputFieldList)
            {
                var objectType = v.FieldType;
                // objectValue is the InputParameter instance itself. Its private _atcName and
                // _defaultValue are read by name, so renaming those fields in InputParameter
                // breaks this lookup.
                var objectValue = v.GetValue(this);
                var GenericTypeArgument = objectType.GetGenericArguments()[0];


                FieldInfo atcNameFieldInfo = objectType.GetField("_atcName", BindingFlags.NonPublic | BindingFlags.Instance);
                string paraNameInAtc = atcNameFieldInfo.GetValue(objectValue) as string;


                FieldInfo defaultValueFieldInfo = objectType.GetField("_defaultValue",BindingFlags.Instance | BindingFlags.NonPublic);
                var newValue = defaultValueFieldInfo.GetValue(objectValue);
                 
                // Types are matched in the order Int32, double, string, enum, and an enum default
                // is stored as its int value in ParamsLong. Any other generic argument throws.
                // Because this method runs outside Draw, that exception is not turned into a
                // corridor error record.
                if (GenericTypeArgument == typeof(Int32))
               {
                    paramsLong.Add(paraNameInAtc, (int)newValue);
               }
               else if (GenericTypeArgument == typeof(double))
               {
                    paramsDouble.Add(paraNameInAtc, (double)newValue);
               }
                else if (GenericTypeArgument == typeof(string))
                {
                    paramsString.Add(paraNameInAtc, (string)newValue);
                }
                else if (GenericTypeArgument.BaseType == typeof(Enum))
                {
                    paramsLong.Add(paraNameInAtc, (int)newValue);
                }
                else
                {
                    throw new SubassemblyException("Wrong in execution Input parameter and atc mapping, make sure you typed exactly the same string for parameter definition and atc file");
                }

            }
           
               
            
        }



        /// <summary>
        /// Reverse of GetInputParameters. It fetches each value from the collection chosen by the
        /// field's type and assigns it through the Value property, whose setter also writes it back
        /// to the corridor state.
        /// </summary>
        private void InitInputParameters()
        {

            if (inputFieldList == null)
            {
                inputFieldList = new List<FieldInfo>();
                //find all input parameter mapping
                InitializeInputParameterList();
            }

            ParamLongCollection paramsLong = this.ContextCorridorState.ParamsLong;
            ParamDoubleCollection paramsDouble = this.ContextCorridorState.ParamsDouble;
            ParamStringCollection paramsString = this.ContextCorridorState.ParamsString;


            foreach (var v in inputFieldList)
            {

                var objectType = v.FieldType;
                var objectValue = v.GetValue(this);
                var classPropertyValue = objectType.GetProperty("Value");
                
                var GenericTypeArgument = objectType.GetGenericArguments()[0];


                FieldInfo atcNameFieldInfo = objectType.GetField("_atcName",BindingFlags.NonPublic | BindingFlags.Instance);
                string paraNameInAtc = atcNameFieldInfo.GetValue(objectValue) as string;


                object newValue;

                if (GenericTypeArgument == typeof(Int32))
                {
                    newValue = paramsLong.Value(paraNameInAtc);
                }
                else if (GenericTypeArgument == typeof(double))
                {
                    newValue = paramsDouble.Value(paraNameInAtc);
                }
                else if (GenericTypeArgument == typeof(string))
                {
                    newValue = paramsString.Value(paraNameInAtc);
                }
                else if (GenericTypeArgument.BaseType == typeof(Enum))
                {
                    newValue = paramsLong.Value(paraNameInAtc);
                }
                else
                {
                    throw new SubassemblyException("Wrong in execution Input parameter and atc mapping, make sure you typed exactly the same string for parameter definition and atc file");
                }

                

                classPropertyValue.SetValue(objectValue,newValue,null);
                
            }

        }





        private void InitializeInputParameterList()
        {

            var type = this.GetType();
            // GetGenericTypeDefinition throws InvalidOperationException for a non-generic field
            // type. The catch below skips such fields, so only InputParameter<> fields are kept.
            var fieldInfoList = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance);

           
            foreach (var fieldInfo in fieldInfoList)
            {
                try
                {
                    var baseType = fieldInfo.FieldType.GetGenericTypeDefinition();
                    if (baseType == typeof(InputParameter<>))
                    {
                        inputFieldList.Add(fieldInfo);
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
        }




        public void Draw()
        {
            try
            {
                // Values must be loaded before DrawImplement runs, otherwise the subclass would
                // see unset inputs.
                InitInputParameters();
                DrawImplement();
            }
            catch (SubassemblyException saex)
            {
                // A SubassemblyException carries its own CorridorError. Civil exceptions and all
                // other exceptions are recorded as ApplicationError, the Civil ones with an extra
                // prefix.
                RecordError(saex.ErrorType, saex.Message);
            }
            catch (Autodesk.Civil.CivilException cex)
            {
                RecordError(CorridorError.ApplicationError, "An internal error of Civil3D occured:" + cex.Message);
            }
            catch (System.Exception ex)
            {
                RecordError(CorridorError.ApplicationError, ex.Message);
            }



        }


        protected void RecordWarning(CorridorError errorType, string msg)
        {
            // The runtime type name is recorded as the source, so the message shows which
            // subassembly reported it.
            ContextCorridorState.RecordError(errorType, CorridorErrorLevel.Warning, msg, this.GetType().ToString(), true);
        }

        protected void RecordError(CorridorError errorType, string msg)
        {
            ContextCorridorState.RecordError(errorType, CorridorErrorLevel.Error, msg, this.GetType().ToString(), true);
        }
       
        protected abstract void DrawImplement();

        
    }

    /// <summary>
    /// Subassembly Exception is used to handle error in a way that does not cause a subassembly to behave abnormally
    /// It is a subset of ApplicationException
    /// </summary>
    public class SubassemblyException : System.ApplicationException
    {
        public CorridorError ErrorType
        { get; set; }
        /// <summary>
        /// Both constructors prefix the message with "Subassembly error:". This one defaults the
        /// error type to ApplicationError.
        /// </summary>
        public SubassemblyException(string msg)
            :base("Subassembly error:" + msg)
        {
            ErrorType = CorridorError.ApplicationError;
        }

        public SubassemblyException(CorridorError error,string msg)
            : base("Subassembly error:" + msg)
        {
            ErrorType = error;
            
        }
    }
}
