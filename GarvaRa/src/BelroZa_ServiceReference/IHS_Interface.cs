#pragma warning disable 1591

namespace GarvaRa.BelroZa_ServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://BelroZa.WindowsService", ConfigurationName="BelroZa_ServiceReference.IHS_Interface")]
    public interface IHS_Interface {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/Add", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/AddResponse")]
        double Add(double n1, double n2);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/Add", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/AddResponse")]
        System.Threading.Tasks.Task<double> AddAsync(double n1, double n2);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/Subtract", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/SubtractResponse")]
        double Subtract(double n1, double n2);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/Subtract", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/SubtractResponse")]
        System.Threading.Tasks.Task<double> SubtractAsync(double n1, double n2);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/Multiply", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/MultiplyResponse")]
        double Multiply(double n1, double n2);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/Multiply", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/MultiplyResponse")]
        System.Threading.Tasks.Task<double> MultiplyAsync(double n1, double n2);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/Divide", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/DivideResponse")]
        double Divide(double n1, double n2);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/Divide", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/DivideResponse")]
        System.Threading.Tasks.Task<double> DivideAsync(double n1, double n2);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/Get", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/GetResponse")]
        string Get();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/Get", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/GetResponse")]
        System.Threading.Tasks.Task<string> GetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/Login", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/LoginResponse")]
        string Login(string license);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/Login", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/LoginResponse")]
        System.Threading.Tasks.Task<string> LoginAsync(string license);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/PostBackup", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/PostBackupResponse")]
        string PostBackup(string ixlebex_call);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/PostBackup", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/PostBackupResponse")]
        System.Threading.Tasks.Task<string> PostBackupAsync(string ixlebex_call);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/PostRemote", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/PostRemoteResponse")]
        string PostRemote(string ixlebex_call);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/PostRemote", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/PostRemoteResponse")]
        System.Threading.Tasks.Task<string> PostRemoteAsync(string ixlebex_call);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/GetComputer", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/GetComputerResponse")]
        string GetComputer(string id_computer);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/GetComputer", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/GetComputerResponse")]
        System.Threading.Tasks.Task<string> GetComputerAsync(string id_computer);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/GetWorkgroup", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/GetWorkgroupResponse")]
        string GetWorkgroup(string id_workgroup);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/GetWorkgroup", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/GetWorkgroupResponse")]
        System.Threading.Tasks.Task<string> GetWorkgroupAsync(string id_workgroup);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/ChangeWorkGroupName", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/ChangeWorkGroupNameResponse")]
        string ChangeWorkGroupName(string id_workgroup, string new_name);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/ChangeWorkGroupName", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/ChangeWorkGroupNameResponse")]
        System.Threading.Tasks.Task<string> ChangeWorkGroupNameAsync(string id_workgroup, string new_name);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/PutComputerInWg", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/PutComputerInWgResponse")]
        string PutComputerInWg(string wg_name, string first_registration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/PutComputerInWg", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/PutComputerInWgResponse")]
        System.Threading.Tasks.Task<string> PutComputerInWgAsync(string wg_name, string first_registration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/RemoveComputerFromWg", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/RemoveComputerFromWgResponse")]
        string RemoveComputerFromWg(string name_new_workgroup, string id_computer);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/RemoveComputerFromWg", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/RemoveComputerFromWgResponse")]
        System.Threading.Tasks.Task<string> RemoveComputerFromWgAsync(string name_new_workgroup, string id_computer);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/IB_Refresh", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/IB_RefreshResponse")]
        string IB_Refresh(string ibdata);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/IB_Refresh", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/IB_RefreshResponse")]
        System.Threading.Tasks.Task<string> IB_RefreshAsync(string ibdata);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/PostComputer", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/PostComputerResponse")]
        string PostComputer();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/PostComputer", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/PostComputerResponse")]
        System.Threading.Tasks.Task<string> PostComputerAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/PutJob", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/PutJobResponse")]
        string PutJob(string job_localguid, string scheduling);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/PutJob", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/PutJobResponse")]
        System.Threading.Tasks.Task<string> PutJobAsync(string job_localguid, string scheduling);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/PTask", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/PTaskResponse")]
        void PTask();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/PTask", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/PTaskResponse")]
        System.Threading.Tasks.Task PTaskAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/RTMessage", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/RTMessageResponse")]
        string RTMessage(string message);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/RTMessage", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/RTMessageResponse")]
        System.Threading.Tasks.Task<string> RTMessageAsync(string message);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/RTM", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/RTMResponse")]
        void RTM(string message);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://BelroZa.WindowsService/IHS_Interface/RTM", ReplyAction="http://BelroZa.WindowsService/IHS_Interface/RTMResponse")]
        System.Threading.Tasks.Task RTMAsync(string message);
    }
}

#pragma warning restore 1591
