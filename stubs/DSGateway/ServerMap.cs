/*
 * Stand-in for the repository client's server map (DSServerMap): a server logs on
 * to the local sample repository at its DocuShareAddress, opens gateways and creates item objects
 * by handle; the store of mapped servers holds the sample repository.
 */
using System;
using System.Collections.Generic;
using DSGATEWAYLib;
using DSITEMENUMLib;

namespace DSServerMap
{
    public interface IServer
    {
        string DocuShareAddress { get; set; }
        string UserName { get; set; }
        string Password { get; set; }
        string Domain { get; set; }
        int UseProxy { get; set; }
        string ProxyAddress { get; set; }
        int Options { get; set; }
        int Version { get; }
        int IsLoggedOn { get; }
        int LastError { get; }
        string ErrorDescription { get; }
        int Logon();
        void Logoff();
        object Open();
        object CreateObject(string handle);
    }

    public class ServerClass : IServer
    {
        private SampleRepository _repository;
        private string _user;

        public string DocuShareAddress { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public int UseProxy { get; set; }
        public string ProxyAddress { get; set; }
        public int Options { get; set; }
        public int Version => _repository?.Version ?? 0;
        public int IsLoggedOn => _user != null ? 1 : 0;
        public int LastError { get; private set; }
        public string ErrorDescription { get; private set; }

        /// <summary>0 when logged on; -101 with LastError 404 for an unknown address or 401 for refused credentials.</summary>
        public int Logon()
        {
            _user = null;
            _repository = SampleRepository.At(DocuShareAddress);
            if (_repository == null)
            {
                LastError = 404;
                ErrorDescription = "No repository answers at " + DocuShareAddress;
                return SampleRepository.StatusLogonFailed;
            }
            LastError = _repository.Logon(UserName, Password, Domain, out _user);
            ErrorDescription = LastError == 0 ? null : "Unauthorized";
            if (LastError == 0)
                WebPages.Serve(_repository);
            return LastError == 0 ? 0 : SampleRepository.StatusLogonFailed;
        }

        public void Logoff()
        {
            _user = null;
        }

        public object Open()
        {
            var gateway = new GatewayHandlerClass { Repository = _repository };
            gateway.DSAccessData.DocuShareAddress = DocuShareAddress;
            gateway.DSAccessData.AuthToken = _user == null ? null : "DSSESSION=" + _user;
            return gateway;
        }

        public object CreateObject(string handle)
        {
            var element = _repository?.Find(handle);
            if (element == null)
                throw new ArgumentException("No object " + handle, nameof(handle));
            // An object made by a logged-on server loads its properties through that server's gateway.
            var item = new ItemObj(_repository, element);
            item.AttachGateway((IGatewayHandler)Open(), false);
            item.DSLoadProps();
            return item;
        }
    }

    public interface Store
    {
        int Load();
        void Reset();
        int NextPos { get; }
        IServer NextItem { get; }
    }

    /// <summary>The client's mapped servers: the one sample repository, when its file is there.</summary>
    public class StoreClass : Store
    {
        private readonly List<IServer> _servers = new List<IServer>();
        private int _position;

        public int Load()
        {
            _servers.Clear();
            if (!System.IO.File.Exists(SampleRepository.FilePath))
                return -1;
            var address = (string)System.Xml.Linq.XElement.Load(SampleRepository.FilePath).Attribute("address");
            _servers.Add(new ServerClass { DocuShareAddress = address });
            return 0;
        }

        public void Reset() { _position = 0; }
        public int NextPos => _position < _servers.Count ? _position + 1 : 0;
        public IServer NextItem => _servers[_position++];
    }
}
