/*
 * Serves as the base class for a driver plugin, exposing its name, company, driver version and
 * device manager.
 */
namespace RentaZa.DAQami.Hal
{
	public abstract class HalPlugin
	{
		protected HalPlugin()
		{

		}

		public abstract string Name { get; }

		public abstract string CompanyName { get; }

		public abstract string DriverVersion { get; }

        public abstract IPluginDeviceManager DeviceManager { get; }
    }
}
