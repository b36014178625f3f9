/*
 * Runs one request and answer over a real loopback socket. The player side writes a GET_FILE
 * request with BinaryWriter2, the server side parses it with BinaryReader2, and then the server
 * answers with a string and a UInt64 whose raw bytes the player side checks. Both sides run on one
 * thread, which works because each message fits in the socket buffers before the other side reads
 * it.
 */
using System.Net;
using System.Net.Sockets;
using bosxixi.ScorpioPlayer.Core;
using Xunit;

namespace ScorpioNetworkStreaming.Tests
{
    public class SessionFramingTests
    {
        [Fact]
        public void PlayerRequestAndServerAnswerAreFramedBigEndianAndCounted()
        {
            // Port 0 lets the system pick a free port, which is read back after Start.
            var server = new ActiveTcpListener(IPAddress.Loopback, 0);
            server.Start();
            Assert.True(server.IsActive);
            var port = ((IPEndPoint)server.LocalEndpoint).Port;

            using (var player = new TcpClient())
            {
                player.Connect(IPAddress.Loopback, port);
                using (var session = server.AcceptTcpClient())
                {
                    var playerStream = player.GetStream();
                    var playerWriter = new BinaryWriter2(playerStream);
                    int playerOut = 0;
                    // BinaryWriter2 does not override Write(int), which would write little-endian,
                    // so the request head is written as bytes: 00 00 00 06 is GET_FILE and 00 01
                    // 00 00 is 65536.
                    playerWriter.Write(new byte[] { 0, 0, 0, (byte)SocketAction.GET_FILE, 0, 1, 0, 0 });
                    playerWriter.Write("影片 1.mkv", ref playerOut);
                    playerWriter.Write(0x0102030405060708UL);
                    playerWriter.Flush();
                    // "影片 1.mkv" is 12 UTF-8 bytes, three for each of the two CJK characters and
                    // six ASCII bytes. Only the string adds to the count, so it is 4 + 12.
                    Assert.Equal(4 + 12, playerOut);

                    var reader = new BinaryReader2(session.GetStream());
                    int bytesIn = 0;
                    Assert.Equal(SocketAction.GET_FILE, (SocketAction)reader.ReadInt32());
                    Assert.Equal(65536u, reader.ReadUInt32());
                    Assert.Equal("影片 1.mkv", reader.ReadString(ref bytesIn));
                    Assert.Equal(0x0102030405060708UL, reader.ReadUInt64());
                    // The reader's count equals the writer's because only ReadString adds to
                    // either count.
                    Assert.Equal(4 + 12, bytesIn);

                    var writer = new BinaryWriter2(session.GetStream());
                    int bytesOut = 0;
                    writer.Write("é", ref bytesOut);
                    writer.Write(0x0102030405060708UL);
                    writer.Flush();
                    // "é" encodes as C3 A9, so the count is 4 + 2.
                    Assert.Equal(4 + 2, bytesOut);

                    var wire = new byte[14];
                    // Read can return fewer bytes than asked, so it loops until all 14 bytes have
                    // arrived.
                    for (int read = 0; read < wire.Length;)
                    {
                        read += playerStream.Read(wire, read, wire.Length - read);
                    }
                    // The prefix is 00 00 00 02, then C3 A9, then the ulong with its most
                    // significant byte first.
                    Assert.Equal(new byte[] { 0, 0, 0, 2, 0xC3, 0xA9, 1, 2, 3, 4, 5, 6, 7, 8 }, wire);
                }
            }

            server.Stop();
            // Stop clears Active, so IsActive now reads false.
            Assert.False(server.IsActive);
        }
    }
}
