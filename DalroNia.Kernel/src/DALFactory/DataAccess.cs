using System.Data.SqlClient;
using System.Web;
using System.Configuration;
using DalroNia.Provider;
using DalroNia.Kernel.IDAL;

namespace DalroNia.Kernel.DALFactory
{
    /// <summary>
    /// Abstract Factory pattern to create the DAL. It is a configurable
    /// data access component.
    /// </summary>
    public class DataAccess
    {
        private static readonly string DataServiceName = 
			ConfigurationManager.AppSettings["dal"];

        public static IDataService DataService
        {
            get
            {
                return (IDataService)Reflection.CreateObject( 
					DataServiceName + ".DataService",  DataServiceName);
            }
        }
    }
}
