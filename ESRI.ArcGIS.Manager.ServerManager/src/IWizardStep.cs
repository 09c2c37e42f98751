/*
 * Lets each wizard step load its fields from shared state and save them back.
 */
namespace ESRI.ArcGIS.Manager.ServerManager
{
	public interface IWizardStep
	{
		void ReadFromState();
		void WriteToState();
	}
}
