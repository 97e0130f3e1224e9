// Stand-in for WMI (System.Management), a Windows host that Mono does not implement. Only the
// members that Form_Branch.GetDeviceNames calls are here. Win32_PnPEntity yields one object per
// device instance key, HKLM\SYSTEM\CurrentControlSet\Enum\<enumerator>\<device>\<instance>,
// whose Name is the key's FriendlyName, else its DeviceDesc.
using System.Collections;
using Microsoft.Win32;

namespace System.Management
{
    public class ManagementClass
    {
        private string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            // Any class other than Win32_PnPEntity throws here, unlike WMI, which returns the
            // instances of any class it defines.
            if (!string.Equals(className, "Win32_PnPEntity", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("The stand-in knows only Win32_PnPEntity, not " + className);
            }

            ArrayList devices = new ArrayList();
            RegistryKey enumKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum");
            if (enumKey != null)
            {
                foreach (string enumerator in enumKey.GetSubKeyNames())
                {
                    RegistryKey enumeratorKey = enumKey.OpenSubKey(enumerator);
                    foreach (string device in enumeratorKey.GetSubKeyNames())
                    {
                        RegistryKey deviceKey = enumeratorKey.OpenSubKey(device);
                        foreach (string instance in deviceKey.GetSubKeyNames())
                        {
                            RegistryKey instanceKey = deviceKey.OpenSubKey(instance);
                            devices.Add(new ManagementObject(instanceKey.GetValue("FriendlyName") ?? instanceKey.GetValue("DeviceDesc")));
                            instanceKey.Close();
                        }
                        deviceKey.Close();
                    }
                    enumeratorKey.Close();
                }
                enumKey.Close();
            }
            return new ManagementObjectCollection(devices);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private ArrayList objects;

        internal ManagementObjectCollection(ArrayList objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private object name;

        internal ManagementObject(object name)
        {
            this.name = name;
        }

        public object GetPropertyValue(string propertyName)
        {
            // WMI property names are not case-sensitive.
            if (!string.Equals(propertyName, "Name", StringComparison.OrdinalIgnoreCase))
            {
                // Any property other than Name throws here, whereas a real ManagementObject
                // exposes every property of its class.
                throw new ArgumentException("The stand-in knows only the Name property, not " + propertyName);
            }
            return name;
        }
    }
}
