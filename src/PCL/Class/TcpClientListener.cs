/*
 * Serves one accepted client socket on its own thread: it receives up to 1024 bytes, decodes them
 * as an ISO-8859-8 request, passes it to PclServiceWrapper and sends back the reply, or a
 * generated error reply when that reply is empty. The finally block stops the listener after every
 * pass, so a connection handles one request, then is closed and marked for TcpServer to purge.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PCL.Class
{
	 public class TcpClientListener
	{
		Socket _clientSocket = null;
		bool _stopClient = false;
			Thread _clientListenerThread = null;
			bool _markedForDeletion = false;
			/// <summary>
			/// Decodes incoming requests and encodes socket error text sent back to the client;
			/// normal responses use Encoding.Default instead.
			/// </summary>
			readonly Encoding _hebEncoding = Encoding.GetEncoding("ISO-8859-8");
	 
			public TcpClientListener(Socket clientSocket)
				{
					_clientSocket = clientSocket;
				}
			~TcpClientListener()
				{
					StopSocketListener();
				}
	
	//-----------------------------------------------------	// Start Listener
			public void StartSocketListener()
				{
					if (_clientSocket != null)
					{
						_clientListenerThread = new Thread(SocketListenerThreadStart);
						_clientListenerThread.Start();
					}
				}
	// ---------------------------------------------------
			void SocketListenerThreadStart()
				{
					int recdListenerBytes = 0;
					var bytes = new byte[1024];
	
					// ServiceStarted is cleared by the service's OnStop, so every client loop ends
					// when the service stops.
					while (!_stopClient && EvtetecPclService.ServiceStarted)
					{
						try
						{
							if (_clientSocket != null)
								recdListenerBytes = _clientSocket.Receive(bytes);
	
							ParseReceiveBuffer(bytes, recdListenerBytes);
						}
						catch (SocketException e)
						{
							if (_clientSocket != null && _clientSocket.Connected)
								_clientSocket.Send(_hebEncoding.GetBytes(e.Message));
						}
						finally
							{
								StopSocketListener();
							}
					}
				}
	//---------------------------------------------------
			void ParseReceiveBuffer(byte[] byteBuffer, int size)
				{
					string requestStr = _hebEncoding.GetString(byteBuffer, 0, size);
					ProcessClientData(requestStr);
				}
	//---------------------------------------------------
			void ProcessClientData(string requestStr)
				{
					Globals.Instance.Log.Info(requestStr, "Send:", false);
	
					// Filling the builder with 8192 spaces gives it that length and capacity for
					// the native call to write into; the result is trimmed afterwards.
					var strB = new StringBuilder(new string(' ', 8192));
					string responseStr;

                    bool res = PclServiceWrapper.ApiDoTransactionExWithService(requestStr, strB);
                    responseStr = strB.ToString().Trim();
					Globals.Instance.Log.Info(res ? responseStr : "Failed\n" + responseStr, "Recieved:", false);

                    responseStr = Utils.CheckOutput(requestStr, responseStr, @"10053");
	                if (strB.ToString() != responseStr)
                        strB.Replace(strB.ToString(), responseStr);

					byte[] byteBuffer = Encoding.Default.GetBytes(responseStr);
	
					_clientSocket.Send(byteBuffer);
				}
	//---------------------------------------------------
			public void StopSocketListener()
				{
					_stopClient = true;
	
					if (_clientSocket != null)
					{
						try
						{
							_clientSocket.Close();
							// Skipped when running on the listener thread itself, as from its own
							// finally block; other callers wait up to 3210 ms for it to finish and
							// then abort it.
							if (_clientListenerThread != Thread.CurrentThread)
							{
								_clientListenerThread.Join(3210);
								if (_clientListenerThread != null && _clientListenerThread.IsAlive)
									_clientListenerThread.Abort();
							}
						}
						catch
						{
							Thread.ResetAbort();
						}
						finally
						{
							_clientListenerThread = null;
							_clientSocket = null;
							_markedForDeletion = true;
						}
					}
				}
	
	//-----------------------------------------------------	Self detection
			public bool IsMarkedForDeletion()
				{
					return _markedForDeletion;
				}
	}
}
