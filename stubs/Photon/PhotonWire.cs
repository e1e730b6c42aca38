// Stand-in for the Photon client and server: the wire between them. Every program on this machine reaches one
// server at the address in SUPERASQR_PHOTON_SERVER (host:port, default localhost:5055); the first program that
// finds nobody serving there starts the server as a process of its own (PhotonServer.cs), which outlives it. A
// message is a length-prefixed list of values, each written with its type, so that a raised event's table
// arrives with the types it was sent with.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Photon.Realtime
{
	internal static class PhotonWire
	{
		internal static string Host
		{
			get { return Setting.Substring(0, Setting.LastIndexOf(':')); }
		}

		internal static int Port
		{
			get { return int.Parse(Setting.Substring(Setting.LastIndexOf(':') + 1)); }
		}

		private static string Setting
		{
			get
			{
				string setting = Environment.GetEnvironmentVariable("SUPERASQR_PHOTON_SERVER");
				return string.IsNullOrEmpty(setting) ? "localhost:5055" : setting;
			}
		}

		/// <summary>A connection to the server, started first when nobody serves the address; null when neither works.</summary>
		internal static TcpClient Connect()
		{
			TcpClient connection = TryConnect(Host, Port);
			if (connection == null)
			{
				// Its own session, so that stopping this program (Ctrl+C) leaves the server to the others.
				ProcessStartInfo start = new ProcessStartInfo("setsid") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
				start.ArgumentList.Add("dotnet");
				start.ArgumentList.Add(typeof(PhotonWire).Assembly.Location);
				start.ArgumentList.Add("--photon-server");
				Process.Start(start);
				for (int i = 0; i < 50 && connection == null; i++)
				{
					Thread.Sleep(100);
					connection = TryConnect(Host, Port);
				}
			}
			return connection;
		}

		private static TcpClient TryConnect(string host, int port)
		{
			TcpClient connection = new TcpClient { NoDelay = true };
			try
			{
				connection.Connect(host, port);
				return connection;
			}
			catch (SocketException)
			{
				connection.Dispose();
				return null;
			}
		}

		internal static void Write(Stream stream, params object[] message)
		{
			MemoryStream buffer = new MemoryStream();
			using (BinaryWriter writer = new BinaryWriter(buffer))
			{
				writer.Write(0);
				WriteValue(writer, message);
				writer.Seek(0, SeekOrigin.Begin);
				writer.Write((int)buffer.Length - 4);
			}
			byte[] bytes = buffer.ToArray();
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>The next message; throws EndOfStreamException or IOException when the connection ends.</summary>
		internal static object[] Read(BinaryReader reader)
		{
			int length = reader.ReadInt32();
			using (BinaryReader message = new BinaryReader(new MemoryStream(reader.ReadBytes(length))))
			{
				return (object[])ReadValue(message);
			}
		}

		private static void WriteValue(BinaryWriter writer, object value)
		{
			switch (value)
			{
				case null:
					writer.Write('n');
					break;
				case Enum enumValue:
					writer.Write('e');
					writer.Write(enumValue.GetType().AssemblyQualifiedName);
					writer.Write(Convert.ToInt32(enumValue));
					break;
				case bool flag:
					writer.Write('b');
					writer.Write(flag);
					break;
				case byte number:
					writer.Write('y');
					writer.Write(number);
					break;
				case int number:
					writer.Write('i');
					writer.Write(number);
					break;
				case float number:
					writer.Write('f');
					writer.Write(number);
					break;
				case string text:
					writer.Write('s');
					writer.Write(text);
					break;
				case IDictionary table:
					writer.Write('t');
					writer.Write(table.Count);
					foreach (DictionaryEntry entry in table)
					{
						WriteValue(writer, entry.Key);
						WriteValue(writer, entry.Value);
					}
					break;
				case object[] list:
					writer.Write('a');
					writer.Write(list.Length);
					foreach (object item in list)
					{
						WriteValue(writer, item);
					}
					break;
				default:
					throw new NotSupportedException("Photon cannot send a " + value.GetType());
			}
		}

		private static object ReadValue(BinaryReader reader)
		{
			switch (reader.ReadChar())
			{
				case 'e':
					Type type = Type.GetType(reader.ReadString(), true);
					return Enum.ToObject(type, reader.ReadInt32());
				case 'b':
					return reader.ReadBoolean();
				case 'y':
					return reader.ReadByte();
				case 'i':
					return reader.ReadInt32();
				case 'f':
					return reader.ReadSingle();
				case 's':
					return reader.ReadString();
				case 't':
					ExitGames.Client.Photon.Hashtable table = new ExitGames.Client.Photon.Hashtable();
					for (int count = reader.ReadInt32(); count > 0; count--)
					{
						object key = ReadValue(reader);
						table[key] = ReadValue(reader);
					}
					return table;
				case 'a':
					object[] list = new object[reader.ReadInt32()];
					for (int i = 0; i < list.Length; i++)
					{
						list[i] = ReadValue(reader);
					}
					return list;
				default:
					return null;
			}
		}
	}
}
