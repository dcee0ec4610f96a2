/*
 * Accepts TCP connections and hands each one to a TcpClientListener on its own thread. Starting
 * launches the listener socket, an accept thread and a low-priority purging thread that drops
 * listeners marked for deletion; both threads share _mSocketListenersList under a lock. Stopping
 * sets the stop flags, stops the socket, waits up to 3210 ms per thread before aborting it, then
 * stops every remaining client.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UtilsLib;

namespace PCL.Class
{
	 public class TcpServer
	{
		TcpListener _mServer = null;
			bool _mStopServer = false;
			bool _mStopPurging = false;
			Thread _mServerThread;
			Thread _mPurgingThread;
			ArrayList _mSocketListenersList = null;
	
			/// <summary>
			/// These static defaults are computed on first use of TcpServer: this reads
			/// Globals.Instance, and a HostPort setting that is not an integer makes the type
			/// initializer throw, failing every later TcpServer use.
			/// </summary>
			public static IPAddress DEFAULT_SERVER = Globals.Instance.ServerIpAddress;
			public static int DEFAULT_PORT = Convert.ToInt32(UtilsL.ConfigIniValue(UtilsL.ConfigIniType.HostPort));
			public static IPEndPoint DEFAULT_IP_END_POINT = new IPEndPoint(DEFAULT_SERVER, DEFAULT_PORT);
	//---------------------------------------------------
			public TcpServer()
				{
					Init(DEFAULT_IP_END_POINT);
				}
	//---------------------------------------------------
			public TcpServer(IPAddress serverIp)
				{
					Init(new IPEndPoint(serverIp, DEFAULT_PORT));
				}
	//---------------------------------------------------
			public TcpServer(int port)
				{
					Init(new IPEndPoint(DEFAULT_SERVER, port));
				}
	//---------------------------------------------------
			public TcpServer(IPAddress serverIp, int port)
				{
					Init(new IPEndPoint(serverIp, port));
				}
	//---------------------------------------------------
			public TcpServer(IPEndPoint ipNport)
				{
					Init(ipNport);
				}
	//---------------------------------------------------
			~TcpServer()
				{
					StopServerWithService();
				}
	//-----------------------------------------------------
			void Init(IPEndPoint ipNport)
				{
					try
					{
						_mServer = new TcpListener(ipNport);
					}
					catch
					{
						// A null listener makes StartServerWithService do nothing and
						// StopServerWithService skip its cleanup.
						_mServer = null;
					}
				}
	//---------------------------------------------------
			public void StartServerWithService()
				{
					if (_mServer != null)
					{
						_mSocketListenersList = new ArrayList();
		
						_mServer.Start();
						_mServerThread = new Thread(ServerThreadStart);
						_mServerThread.Start();
						_mPurgingThread = new Thread(PurgingThreadStart) { Priority = ThreadPriority.Lowest };
						_mPurgingThread.Start();
					}
				}
	//---------------------------------------------------
			public void StopServerWithService()
				{
					_mStopServer = true;
					_mStopPurging = true;
					if (_mServer != null)
					{
						try
						{
							// Stopping the listener makes a blocked AcceptSocket throw, so the
							// accept thread gets to see the stop flag.
							_mServer.Stop();
		
							if (_mServerThread != null)
							{
								_mServerThread.Join(3210);
								if (_mServerThread.IsAlive)
									_mServerThread.Abort();
							}
		
			                if (_mPurgingThread != null)
							{
								_mPurgingThread.Join(3210);
								if (_mPurgingThread.IsAlive)
									_mPurgingThread.Abort();
							}
						}
						catch
						{
							Thread.ResetAbort();
						}
						finally
						{
							// Runs even if the joins fail, so clients are stopped; with _mServer
							// cleared, this instance cannot be started again.
							StopAllSocketListeners();
							_mServer = null;
							_mServerThread = null;
			                _mStopPurging = true;
							_mPurgingThread = null;
						}
					}
	            }
	
	//---------------------------------------------	Server Stop.
			void StopAllSocketListeners()
				{
					if (_mSocketListenersList != null)
					{
						try
						{
							foreach (TcpClientListener socket in _mSocketListenersList)
							{
								socket.StopSocketListener();
							}
						}
						catch {  }
						finally
						{
							_mSocketListenersList.Clear();
							_mSocketListenersList = null;
						}
					}
				}
		
	//---------------------------------------------------	Server Listener
			void ServerThreadStart()
				{
					while (!_mStopServer && EvtetecPclService.ServiceStarted)
					{
						try
						{
							Socket pSocket = _mServer.AcceptSocket();
							var executorSocketListener = new TcpClientListener(pSocket);
							lock (_mSocketListenersList)
							{
								_mSocketListenersList.Add(executorSocketListener);
							}
							executorSocketListener.StartSocketListener();
						}
						catch (SocketException e) when (!_mStopServer)
						{
							Globals.Instance.Log.Error(e.Message, "ServerThreadStart", false);
						}
						catch
						{
							// Exceptions after a stop request, and any non-socket exception, end
							// the loop; socket errors while running are only logged and accepting
							// continues.
							_mStopServer = true;
						}
					}
				}
	
	//---------------------------------------------------	Server Listener purging.
			void PurgingThreadStart()
				{
					while (!_mStopPurging)
					{
	                    var alDeleted = new ArrayList();
						// Marked listeners are gathered first and removed after the loop, because
						// an ArrayList cannot be changed while foreach walks it.
						lock (_mSocketListenersList)
						{
							foreach (TcpClientListener socket in _mSocketListenersList)
							{
								if (socket.IsMarkedForDeletion())
								{
									alDeleted.Add(socket);
									// The listener already cleared its socket, so this call only
									// sets its stop flag.
									socket.StopSocketListener();
								}
							}
	
							for (int i = 0; i < alDeleted.Count; i++)
							{
								_mSocketListenersList.Remove(alDeleted[i]);
							}
						}

                        // A 10-second pause in 100 ms steps, so a stop request ends the wait
                        // within about 100 ms.
                        for (int i = 0; i < 100 && !_mStopPurging; i++)
                            Thread.Sleep(100);
					}
				}
	}
}
