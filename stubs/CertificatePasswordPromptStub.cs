// Stand-in for the host's certificate password prompt (ICertificatePasswordUIService): each prompt records the
// certificate's name and takes the next answer (password, import into the store) from a queue that the caller
// fills; no password when the queue is empty.
using System.Collections.Generic;
using Sage.PL.Common.Interfaces.Certificates;

namespace Stubs
{
    public class CertificatePasswordPromptStub : ICertificatePasswordUIService
    {
        public Queue<(string Password, bool Import)> Answers { get; } = new Queue<(string, bool)>();
        public List<string> Asked { get; } = new List<string>();

        public (string PrivateKeyPassword, bool ImportCertificate) ShowPrompt(string certificateName, string privateKey, bool invalidPassword)
        {
            Asked.Add(certificateName);
            return Answers.Count > 0 ? Answers.Dequeue() : (null, false);
        }
    }
}
