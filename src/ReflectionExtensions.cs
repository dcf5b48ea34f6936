/*
 * Invokes a static method by reflection, passing SimulationData as its first argument and
 * Type.Missing for every other parameter so that optional parameters take their default values.
 */
namespace Vsta.Host
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;

    public static class ReflectionExtensions
    {
        public static object InvokeWithListParameters(this MethodBase self, SimulationData data)
        {
            // The null target means only static methods can be called this way.
            return self.Invoke(null, MapListParameters(self, data));
        }

        public static object[] MapListParameters(MethodBase method, SimulationData data)
        {
            object[] parameterArray = null;
            try
            {
                parameterArray = method.GetParameters().Select(p => p.Name).ToArray();
                var newParameters = new object[parameterArray.Length];
                // fill entire array with missing
                for(var i = 0; i < newParameters.Length; i++)
                    newParameters[i] = Type.Missing;
                // A method with no parameters makes this index throw; the catch then shows a
                // message and returns the parameter-name array instead.
                newParameters[0] = data;
                return newParameters;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Failure in VstaBinaryManager:MapListParameters {0}", ex.Message));
                return parameterArray;
            }
        }

    }
}
