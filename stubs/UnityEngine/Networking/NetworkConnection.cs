// Stands in for UNet's NetworkConnection: one end of a link, a TCP socket on the loopback or, for the host's own client, a link in memory that delivers at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
	public class NetworkConnection
	{
		public int connectionId;

		readonly Dictionary<short, NetworkMessageDelegate> handlers;
		readonly Socket socket;
		NetworkConnection localPeer;
		readonly Queue<byte[]> localFrames = new Queue<byte[]>();
		MemoryStream incoming = new MemoryStream();
		MemoryStream outgoing = new MemoryStream();
		internal bool closed;

		internal NetworkConnection(int connectionId, Socket socket, Dictionary<short, NetworkMessageDelegate> handlers)
		{
			this.connectionId = connectionId;
			this.socket = socket;
			this.handlers = handlers;
		}

		internal static void Link(NetworkConnection a, NetworkConnection b)
		{
			a.localPeer = b;
			b.localPeer = a;
		}

		public override string ToString()
		{
			return "connectionId: " + connectionId;
		}

		internal bool Send(short msgType, MessageBase msg)
		{
			NetworkWriter writer = new NetworkWriter();
			msg.Serialize(writer);
			byte[] payload = writer.ToArray();
			if (payload.Length > ushort.MaxValue)
			{
				Debug.LogError("NetworkConnection: message " + msgType + " of " + payload.Length + " bytes is too long");
				return false;
			}
			if (closed)
			{
				return false;
			}
			byte[] frame = Frame(msgType, payload);
			if (localPeer != null)
			{
				// At once to the other end's handler; only behind frames it has not yet had (its connect) does it wait.
				if (localPeer.localFrames.Count > 0)
				{
					localPeer.localFrames.Enqueue(frame);
				}
				else if (!localPeer.closed)
				{
					localPeer.Deliver(frame, 0);
				}
				return true;
			}
			outgoing.Write(frame, 0, frame.Length);
			Flush();
			return true;
		}

		// A frame is [ushort payload length][short message id][payload], as UNet sends it.
		static byte[] Frame(short msgType, byte[] payload)
		{
			byte[] frame = new byte[payload.Length + 4];
			frame[0] = (byte)payload.Length;
			frame[1] = (byte)(payload.Length >> 8);
			frame[2] = (byte)msgType;
			frame[3] = (byte)(msgType >> 8);
			Array.Copy(payload, 0, frame, 4, payload.Length);
			return frame;
		}

		// Sends what the socket takes now; the rest waits for the next frame.
		void Flush()
		{
			SocketError error;
			int sent = outgoing.Length == 0 ? 0 : socket.Send(outgoing.GetBuffer(), 0, (int)outgoing.Length, SocketFlags.None, out error);
			if (sent > 0)
			{
				outgoing = Remainder(outgoing, sent);
			}
		}

		static MemoryStream Remainder(MemoryStream stream, int used)
		{
			MemoryStream rest = new MemoryStream();
			rest.Write(stream.GetBuffer(), used, (int)stream.Length - used);
			return rest;
		}

		// The host's own client: its first frame is the connect, delivered like any other.
		internal void QueueConnect()
		{
			localFrames.Enqueue(Frame(MsgType.Connect, new byte[0]));
		}

		// Delivers what arrived since the last frame, then the loss of the link if it closed.
		internal void Pump()
		{
			if (closed)
			{
				return;
			}
			if (localPeer != null)
			{
				for (int n = localFrames.Count; n > 0 && !closed; n--)
				{
					byte[] frame = localFrames.Dequeue();
					closed = frame[2] == MsgType.Disconnect;
					Deliver(frame, 0);
				}
				return;
			}
			bool lost;
			try
			{
				Flush();
				while (socket.Available > 0)
				{
					byte[] chunk = new byte[socket.Available];
					incoming.Write(chunk, 0, socket.Receive(chunk));
				}
				lost = socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0;
			}
			catch (SocketException)
			{
				lost = true;
			}
			byte[] buffer = incoming.GetBuffer();
			int length = (int)incoming.Length, position = 0;
			while (!closed && length - position >= 4 && length - position - 4 >= (buffer[position] | buffer[position + 1] << 8))
			{
				position = Deliver(buffer, position);
			}
			incoming = Remainder(incoming, position);
			if (lost && !closed)
			{
				Close();
				Dispatch(MsgType.Disconnect, new byte[0]);
			}
		}

		int Deliver(byte[] buffer, int position)
		{
			int size = buffer[position] | buffer[position + 1] << 8;
			short msgType = (short)(buffer[position + 2] | buffer[position + 3] << 8);
			byte[] payload = new byte[size];
			Array.Copy(buffer, position + 4, payload, 0, size);
			Dispatch(msgType, payload);
			return position + 4 + size;
		}

		internal void Dispatch(short msgType, byte[] payload)
		{
			NetworkMessageDelegate handler;
			if (!handlers.TryGetValue(msgType, out handler))
			{
				Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
				return;
			}
			try
			{
				handler(new NetworkMessage { conn = this, reader = new NetworkReader(payload) });
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		// Closes this end without a report here; the other end sees a disconnect.
		internal void Close()
		{
			if (closed)
			{
				return;
			}
			closed = true;
			if (localPeer != null)
			{
				localPeer.localFrames.Enqueue(Frame(MsgType.Disconnect, new byte[0]));
				return;
			}
			try
			{
				if (socket.Connected)
				{
					socket.Blocking = true;
					Flush();
					socket.Shutdown(SocketShutdown.Both);
				}
			}
			catch (SocketException)
			{
			}
			socket.Close();
		}
	}
}
