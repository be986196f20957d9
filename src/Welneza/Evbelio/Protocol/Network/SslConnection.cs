using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Welneza.Common.Utility;
using Welneza.Common.Utility.Async;

namespace Welneza.Evbelio.Protocol.Network
{
    /// <summary>
    /// A secure SSL connection over a non-secure base stream.
    /// </summary>
    public class SslConnection : DisposableBase, INetworkConnection
    {
        /// <summary>
        /// Prefix all logging output with the namespace and the classname
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType!);

        /// <summary>
        /// Sits on top of BaseConnection.Stream. The false passed to SslStream means disposing this
        /// stream alone leaves the inner stream open, so Dispose and Close shut down the base
        /// connection themselves.
        /// </summary>
        private readonly SslStream _sslStream;

        /// <summary>
        /// Gets the local ip address.
        /// </summary>
        public string? LocalIp => BaseConnection.LocalIp;

        /// <summary>
        /// Gets the local end point.
        /// </summary>
        public string? LocalEndPoint => BaseConnection.LocalEndPoint;

        /// <summary>
        /// Gets the remote ip address.
        /// </summary>
        public string? RemoteIp => BaseConnection.RemoteIp;

        /// <summary>
        /// Gets the remote end point.
        /// </summary>
        public string? RemoteEndPoint => BaseConnection.RemoteEndPoint;

        /// <summary>
        /// Gets the connection details.
        /// </summary>
        public string ConnectionDetails => $"{BaseConnection.ConnectionDetails} [secured]";

        /// <summary>
        /// Gets the connection time stamp in UTC.
        /// </summary>
        public DateTime ConnectionTimeStampUtc => BaseConnection.ConnectionTimeStampUtc;

        /// <summary>
        /// Gets the timestamp in UTC of the last data received over this connection.
        /// </summary>
        public DateTime? LastReceivedTimeStampUtc => BaseConnection.LastReceivedTimeStampUtc;

        /// <summary>
        /// Gets a value indicating whether this instance is currently connected and the underlying socket is available.
        /// </summary>
        /// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
        public bool IsConnected => BaseConnection.IsConnected;

        /// <summary>
        /// Gets the number of bytes read by this stream.
        /// </summary>
        /// <value>The bytes read.</value>
        public long BytesRead => BaseConnection.BytesRead;

        /// <summary>
        /// Gets the number of bytes written by this stream.
        /// </summary>
        /// <value>The bytes written.</value>
        public long BytesWritten => BaseConnection.BytesWritten;

        /// <summary>
        /// Gets the base network connection.
        /// </summary>
        public INetworkConnection BaseConnection { get; }

        /// <summary>
        /// Gets or sets a list of public key thumbprints which are whitelisted for SSL communication.
        /// </summary>
        public IList<string> WhitelistedCertificates { get; } = new List<string>();

        /// <summary>
        /// Gets or sets a callback that is called when the remote party needs certificate validation.
        /// </summary>
        public RemoteCertificateValidationCallback? RemoteCertificateValidationCallback { get; set; }

        /// <summary>
        /// Gets or sets a callback that is called when the remote party needs certificate selection.
        /// </summary>
        public LocalCertificateSelectionCallback? LocalCertificateSelectionCallback { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this SSL connection should allow certificates that are invalid,
        /// e.g. if chain sanity checks fail.
        /// </summary>
        public bool AllowInvalidServerCertificate { get; set; }

        /// <summary>
        /// Gets the public key of the certificate used by the remote party.
        /// </summary>
        public string? CertificatePublicKey { get; private set; }

        /// <summary>
        /// Gets the whitelisted public key of the certificate used by the remote party.
        /// </summary>
        /// <remarks>
        /// Ignored if <see cref="RemoteCertificateValidationCallback"/> is set.
        /// </remarks>
        public string? UsedWhitelistedCertificate { get; private set; }

        /// <summary>
        /// Gets the a summary of certificate errors, if any.
        /// </summary>
        public string? CertificateError { get; private set; }

        /// <summary>
        /// Gets a reference to the actual stream that can be used for sending data.
        /// </summary>
        public Stream Stream
        {
            get
            {
                CheckDisposed();
                return _sslStream;
            }
        }

        /// <summary>
        /// Occurs when connection has been closed.
        /// </summary>
        public event EventHandler? ConnectionClosed;
        
        /// <summary>
        /// Subscribes to close events before the SSL stream is created, so closing the base
        /// connection also closes this wrapper. The certificate callbacks are bound to this
        /// instance, so the properties that steer them can be set any time before the handshake.
        /// </summary>
        public SslConnection(INetworkConnection baseConnection)
        {
            BaseConnection = baseConnection;
            BaseConnection.ConnectionClosed += OnBaseConnectionConnectionClosed;
            _sslStream = new SslStream(BaseConnection.Stream, false, OnRemoteCertificateValidation, OnLocalCertificateSelection);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the SSL stream first and then the base connection, because this wrapper
            // owns both. The handler on ConnectionClosed is never removed.
            if (disposing)
            {
                _sslStream.Dispose();
                (BaseConnection as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// Signals the stream to close.
        /// </summary>
        /// <param name="closeImmediately">if set to <c>true</c> close immediately, else ensure that all buffers are flushed.</param>
        /// <exception cref="ObjectDisposedException" />
        public void Close(bool closeImmediately)
        {
            // Returns quietly once disposed, even though ObjectDisposedException is documented. A
            // normal close flushes pending encrypted data before the stream is closed.
            if (IsDisposed) return;
            if (!closeImmediately) _sslStream.Flush();
            _sslStream.Close();
            BaseConnection.Close(closeImmediately);
        }
        
        /// <summary>
        /// Initializes the SSL connection for a server connection.
        /// </summary>
        /// <param name="certificate">The certificate used to authenticate the server.</param>
        /// <param name="allowInsecure">setting to <c>true</c> returns <c>false</c> instead of throwing when the authentication times out</param>
        /// <returns>Secure status</returns>
        /// <exception cref="ObjectDisposedException" />
        public bool InitializeServer(X509Certificate certificate, bool allowInsecure)
        {
            // Only a socket timeout counts as "not secured", and only when allowInsecure is true;
            // every other failure is logged and rethrown. The caller then has to decide what to do
            // with an unsecured stream.
            CheckDisposed();
            try
            {
                _sslStream.AuthenticateAsServer(certificate);
                return true;
            }
            catch (Exception e)
            {
                if (allowInsecure && (e.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut)
                {
                    return false;
                }
                if (Log.IsWarnEnabled) Log.Warn($"Unable to authenticate SSL connection ({BaseConnection}): {e.Message}");
                throw;
            }
        }

        /// <summary>
        /// Initializes the SSL connection for a client connection.
        /// </summary>
        /// <exception cref="ObjectDisposedException" />
        public async Task InitializeClientAsync(string certificateSubject, CancellationToken cancellationToken = default)
        {
            CheckDisposed();
            try
            {
                // A refused certificate or a failed handshake throws here. The token stops the
                // wait, not the handshake.
                await _sslStream.AuthenticateAsClientAsync(certificateSubject)
                                .WithCancellationAsync(cancellationToken)
                                .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled) Log.Error($"Unable to authenticate SSL connection ({BaseConnection}): {e.Message}");
                throw;
            }
        }

        #region Overrides of Object

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return $"{BaseConnection}-SSL";
        }

        #endregion

        /// <summary>
        /// Closes the SSL stream when the base connection goes away, then raises the event with
        /// this instance as the sender, not the base connection.
        /// </summary>
        private void OnBaseConnectionConnectionClosed(object? sender, EventArgs e)
        {
            _sslStream.Close();
            ConnectionClosed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// State from any earlier validation is cleared first. Once a custom callback is set it
        /// alone decides, and the whitelist and the error summary are skipped.
        /// </summary>
        private bool OnRemoteCertificateValidation(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors sslPolicyErrors)
        {
            CertificatePublicKey = certificate?.GetPublicKeyString();
            UsedWhitelistedCertificate = null;
            CertificateError = null;

            var validationCallback = RemoteCertificateValidationCallback;
            if (validationCallback != null)
            {
                // Use a custom callback for remote certificate validation
                return validationCallback(sender, certificate, chain, sslPolicyErrors);
            }
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                // No SSL policy error, so just authorize
                return true;
            }

            // Find whitelisted certificates if available
            UsedWhitelistedCertificate = WhitelistedCertificates.FirstOrDefault(tp => tp != null &&
                                                                                      tp.Equals(certificate?.GetPublicKeyString(), StringComparison.InvariantCultureIgnoreCase));

            // Build a summary error
            var sb = new StringBuilder();
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                sb.AppendLine($"Got SSL policy error(s): {sslPolicyErrors}");
            }

            // Provide some helpful status hints
            sb.AppendLine($"Current time: {DateTime.UtcNow:s} (UTC)");
            // With chain errors, the report lists each chain element and the reported status
            // entries to help find which link failed.
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                sb.Append("The remote certificate has chain errors");
                if (chain != null)
                {
                    sb.AppendLine(" The following chain has been used:");
                    for (var i = 0; i < chain.ChainElements.Count; i++)
                    {
                        var chainElement = chain.ChainElements[i];
                        sb.Append($"- #{i}: ");
                        
                        if (!string.IsNullOrEmpty(chainElement.Information))
                        {
                            sb.Append("Information: '" + chainElement.Information + "', ");
                        }

                        var chainElementCertificate = chainElement.Certificate;
                        if (chainElementCertificate != null)
                        {
                            sb.AppendLine("Certificate information:");
                            sb.AppendLine("        Subject: " + chainElementCertificate.Subject);
                            sb.AppendLine("        Issuer: " + chainElementCertificate.Issuer);
                            sb.AppendLine($"        Valid between: {chainElementCertificate.NotBefore} - {chainElementCertificate.NotAfter}");
                        }
                        else
                        {
                            sb.AppendLine();
                        }
                    }
                    sb.AppendLine();

                    sb.AppendLine("The following chain status has been reported:");
                    for (var i = 0; i < chain.ChainStatus.Length; i++)
                    {
                        var chainStatus = chain.ChainStatus[i];
                        sb.AppendLine($"- #{i}: {chainStatus.Status} - {chainStatus.StatusInformation}");
                    }
                }
            }
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
            {
                sb.AppendLine("The remote certificate name doesn't match the expected name.");
            }
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
            {
                sb.AppendLine("The remote certificate is not available.");
            }

            if (certificate != null)
            {
                sb.AppendLine("Certificate information:");
                sb.AppendLine("  Subject: " + certificate.Subject);
                sb.AppendLine("  Issuer: " + certificate.Issuer);
                if (certificate is X509Certificate2 c2)
                {
                    sb.AppendLine($"  Valid between: {c2.NotBefore} - {c2.NotAfter}");
                }
            }
            
            if(UsedWhitelistedCertificate != null)
            {
                sb.AppendLine("Used a whitelisted certificate.");
            }

            // The summary is stored even when the certificate is accepted, so callers can show why
            // a whitelisted or invalid certificate got through.
            CertificateError = sb.ToString();

            // Accepts only a whitelisted key or an explicit opt-in; otherwise any policy error
            // rejects the handshake. An accepted certificate is logged as a warning, a rejected
            // one as an error.
            var allowCertificate = UsedWhitelistedCertificate != null || AllowInvalidServerCertificate;

            // Log the result
            if (allowCertificate)
            {
                Log.Warn(CertificateError);
            }
            else
            {
                Log.Error(CertificateError);
            }
            return allowCertificate;
        }

        /// <summary>
        /// A custom callback takes precedence. Without one, the first local certificate whose
        /// issuer is on the acceptable list is used. If none matches, or the peer sends no list,
        /// the first local certificate is used; with no certificates it returns null.
        /// </summary>
        private X509Certificate? OnLocalCertificateSelection(object sender, string targetHost, X509CertificateCollection localCertificates,
                                                             X509Certificate? remoteCertificate, string[]? acceptableIssuers)
        {
            var callback = LocalCertificateSelectionCallback;
            if (callback != null)
            {
                // Use a custom callback for certificate selection
                return callback(sender, targetHost, localCertificates, remoteCertificate, acceptableIssuers);
            }
            // Use the first certificate from the common name list if possible
            if (localCertificates != null)
            {
                if (acceptableIssuers != null && acceptableIssuers.Any())
                {
                    foreach (var certificate in localCertificates)
                    {
                        // The issuer is compared as an exact string against the list of acceptable
                        // issuers.
                        if (acceptableIssuers.Contains(certificate.Issuer)) return certificate;
                    }
                }
                if (localCertificates.Count > 0) return localCertificates[0];
            }
            return null;
        }
    }
}
