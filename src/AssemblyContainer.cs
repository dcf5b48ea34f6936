/*
 * Loads a user assembly from raw assembly and symbol bytes into a new app domain and looks up six
 * named public methods of its Events type. The static LoadAssembly creates the domain and runs the
 * instance LoadAssembly there through DoCallBack. Because the class is serializable rather than
 * marshal-by-reference, that call runs on a copy, so its results come back only through the
 * domain's "Assembly" and "EventMethods" data slots.
 */
namespace Vsta.Host
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security;
    using System.Security.Permissions;
    using System.Security.Policy;
    using System.Threading;

    [Serializable]
    public class AssemblyContainer
    {
        public byte[] AssemblyData { get; set; }
        public byte[] SymbolData { get; set; }
        public ConcurrentDictionary<string, MethodInfo> Methods { get; set; }
        public Assembly Assembly { get; set; }
        private AppDomain Container { get; set; }

        public AssemblyContainer()
        {
            this.Methods = new ConcurrentDictionary<string, MethodInfo>();
        }

        public void Unload()
        {
            AppDomain.Unload(this.Container);
        }

        /// <summary>
        /// Runs inside the child domain. It loads the user bytes there and loads the assembly named
        /// by the configured domain path, using its assembly name. It then stores the user assembly
        /// in the domain data and requires a type whose simple name is exactly Events, in any
        /// namespace.
        /// </summary>
        public void LoadAssembly()
        {
            var assy = Assembly.Load(this.AssemblyData, this.SymbolData);
            var domainPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Properties.Settings.Default.DomainPath);
            var name = AssemblyName.GetAssemblyName(domainPath);
            Assembly.Load(name);
            this.Container.SetData("Assembly", assy);

            var type = assy.GetTypes().FirstOrDefault(t => t.Name == "Events");
            if (type == null)
                throw new InvalidOperationException("Events type not found.");
            this.GetMethods(type);
        }

        public static AssemblyContainer LoadAssembly(byte[] assemblyBytes, byte[] pdbBytes)
        {
            // The child domain shares the current base directory, so it probes the same folders.
            var domain = AppDomain.CreateDomain(String.Format("AssemblyContainer{0}", Thread.CurrentThread.ManagedThreadId), AppDomain.CurrentDomain.Evidence,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory },
                new PermissionSet(PermissionState.Unrestricted), new StrongName[0]);
            var container = new AssemblyContainer { AssemblyData = assemblyBytes, SymbolData = pdbBytes, Container = domain };
            // invoke method in other app domain
            domain.DoCallBack(container.LoadAssembly);
            // Read back after DoCallBack returns, because the copy that ran in the child domain
            // filled its own Methods, not this instance's.
            container.Methods = (ConcurrentDictionary<string, MethodInfo>)domain.GetData("EventMethods");
            container.Assembly = (Assembly)domain.GetData("Assembly");
            return container;
        }

        private void GetMethods(Type type)
        {
            // GetMethod returns null for a missing public method, so an absent event is stored as
            // a null entry under the same fixed key.
            var method = type.GetMethod("SimStart");
            this.Methods["SimStart"] = method;

            method = type.GetMethod("TimeZero");
            this.Methods["TimeZero"] = method;

            method = type.GetMethod("SimEvent");
            this.Methods["SimEvent"] = method;

            method = type.GetMethod("EndOfTime");
            this.Methods["EndOfTime"] = method;

            method = type.GetMethod("SimEnd");
            this.Methods["SimEnd"] = method;

            method = type.GetMethod("SimCustomize");
            this.Methods["SimCustomize"] = method;
            this.Container.SetData("EventMethods", this.Methods);
        }
    }
}
