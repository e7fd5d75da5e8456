using System.ServiceModel;
using System.Threading.Tasks;

namespace BelroZa.WindowsService
{
    /// <summary>
    /// The local WCF contract that IHS_InterfaceService implements. Its namespace and operation
    /// names give the actions GardeLin's client contract sends.
    /// </summary>
    [ServiceContract(Namespace = "http://BelroZa.WindowsService")]
    public interface IHS_Interface
    {
        [OperationContract]
        double Add(double n1, double n2);
        [OperationContract]
        double Subtract(double n1, double n2);
        [OperationContract]
        double Multiply(double n1, double n2);
        [OperationContract]
        double Divide(double n1, double n2);
        [OperationContract]
        Task<string> Get();
        [OperationContract]
        Task<string> Login(string license);
        [OperationContract]
        Task<string> PostBackup(string ixlebex_call);
        [OperationContract]
        Task<string> PostRemote(string ixlebex_call);
        [OperationContract]
        Task<string> GetComputer(string id_computer);
        [OperationContract]
        Task<string> PostComputer();
        [OperationContract]
        Task<string> GetWorkgroup(string id_workgroup);
        [OperationContract]
        Task<string> ChangeWorkGroupName(string id_workgroup, string new_name);
        [OperationContract]
        Task<string> PutComputerInWg(string wg_name, string first_registration);
        [OperationContract]
        Task<string> RemoveComputerFromWg(string name_new_workgroup, string id_computer);
        [OperationContract]
        Task<string> IB_Refresh(string ibdata);
        [OperationContract]
        Task<string> PutJob(string job_localguid, string scheduling);
        [OperationContract]
        Task PTask();
        [OperationContract]
        Task<string> RTMessage(string message);
        [OperationContract]
        void RTM(string message);
    }
}
