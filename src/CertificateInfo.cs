using Newtonsoft.Json;

namespace App
{
    /// <summary>
    /// Payload serialized to JSON by ErrorReporter and posted to the remote service; Newtonsoft
    /// emits these lowercase property names as the JSON keys.
    /// </summary>
    public class CertificateInfo
    {
        private long _numero;
        private long _cnpjcpf;
        private string _uf;
        private string _serial;
        private string _nome;
        private string _erro;
        private string _versao;

        /// <summary>
        /// Set from the digits of the log detail when they parse as Int64; otherwise keeps the
        /// configured fallback.
        /// </summary>
        public long numero
        {
            get { return _numero; }
            set { _numero = value; }
        }

        /// <summary>
        /// Set from the digits of the status count message when parseable; otherwise keeps the
        /// configured fallback.
        /// </summary>
        public long cnpjcpf
        {
            get { return _cnpjcpf; }
            set { _cnpjcpf = value; }
        }

        public string uf
        {
            get { return _uf; }
            set { _uf = value; }
        }

        public string serial
        {
            get { return _serial; }
            set { _serial = value; }
        }

        public string nome
        {
            get { return _nome; }
            set { _nome = value; }
        }

        public string erro
        {
            get { return _erro; }
            set { _erro = value; }
        }

        public string versao
        {
            get { return _versao; }
            set { _versao = value; }
        }
    }
}
