/*
 * Round trips of the model types with no driver or window involved. They cover the JSON of the FMC
 * user identity and error body, and the XML export with the fields it leaves out. They also check
 * text encryption, the ephemeral port settings and the usage percentages, and how driver addresses
 * decode in both families.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TSAgentModel;
using Xunit;

namespace TSAgent.Tests
{
    public class ModelTests
    {
        public ModelTests() { TestEnv.Init(); }

        [Fact]
        public void UserBindingJsonLeavesOutIdUntilTheServerGivesOne()
        {
            var identity = new FMCUserIdentity { user = "alice", domain = "corp.example", srcIpAddress = "10.1.1.5", srcPatRange = new FMCPortRange(5000, 5999, 5000) };
            // With id unset the JSON leaves it out entirely, while agentInfo is always written as
            // "TSAgent".
            string json = TSAUtils.SerializeJSon(identity);
            Assert.DoesNotContain("\"id\"", json);
            Assert.Contains("\"agentInfo\":\"TSAgent\"", json);
            Assert.Contains("\"srcPatRange\":{\"patRangeStart\":5000,\"userPatEnd\":5999,\"userPatStart\":5000}", json);

            // Once the server's ID is set it survives a serialize and deserialize.
            identity.id = "42";
            Assert.Equal("42", TSAUtils.DeserializeJSon<FMCUserIdentity>(TSAUtils.SerializeJSon(identity)).id);
        }

        [Fact]
        public void ServerErrorBodyGivesItsDescription()
        {
            var error = TSAUtils.DeserializeJSon<FMCError>("{\"error\":{\"category\":\"FRAMEWORK\",\"messages\":[{\"description\":\"Access token invalid.\"}],\"severity\":\"ERROR\"}}");
            // The text shown to the user is the first message's description, which matches
            // ERR_MSG_ACCESS_TOKEN_INVALID.
            Assert.Equal(TSAConstants.ERR_MSG_ACCESS_TOKEN_INVALID, error.error.messages[0].description);
        }

        [Fact]
        public void ExportDataWrittenAsXmlReadsBack()
        {
            var session = new TSAgentUserSessionInfo(3, 5000, 5999) { Username = "alice", Status = TSADataStructureStatus.CREATE_SUCCESS, FMCURLs = new List<FMCUpdateInfo> { new FMCUpdateInfo() } };
            var port = new Port { ephemeralPort = 5001, mappedPort = 60001 };
            port.addIPv4(new IPV4_PROXY { address = 0x0A000105 });
            var driverSession = new TSAgentUserSessionInfo(3, true, 1, 5000, 5999);
            driverSession.tcp.Add(port);
            driverSession.udp.Add(new Port { mappedPort = 60001 });
            var export = new TSAgentExportData
            {
                Driver = new DriverDump(new Sessions { driverSession }, new Processes(), new ExplicitPorts()),
                Service = new TSAgentData
                {
                    TSAgentServiceConfiguration = new TSAgentServiceConfiguration { MaxUsers = 2, FMCs = new List<FMCInfo> { new FMCInfo { IPAddress = "localhost", Password = "secret" } } },
                    TSAgentDataStructure = new List<TSAgentUserSessionInfo> { session }
                }
            };
            string file = Path.Combine(TestEnv.Temp, TSAConstants.TSAGENT_DUMP_FILE_NAME);

            Assert.True(TSAUtils.SerializeXML(export, file));
            var read = TSAUtils.DeSerializeXML<TSAgentExportData>(file);

            Assert.Equal("10.0.1.5", read.Driver.Sessions[0].tcp[0].ipAddress.ToString());
            // A port that never got an address reads back with a null address, not a default one.
            Assert.Null(read.Driver.Sessions[0].udp[0].ipAddress);
            Assert.Equal("alice", read.Service.TSAgentDataStructure[0].Username);
            Assert.Equal(TSADataStructureStatus.CREATE_SUCCESS, read.Service.TSAgentDataStructure[0].Status);
            // The FMC updates and the FMC password are not written to the file; both read back
            // null, and "secret" never reaches the file.
            Assert.Null(read.Service.TSAgentDataStructure[0].FMCURLs);
            Assert.Equal("localhost", read.Service.TSAgentServiceConfiguration.FMCs[0].IPAddress);
            Assert.Null(read.Service.TSAgentServiceConfiguration.FMCs[0].Password);
            Assert.DoesNotContain("secret", File.ReadAllText(file));
        }

        [Fact]
        public void EncryptedTextDecryptsBack()
        {
            foreach (bool useHashing in new[] { true, false })
            {
                // Both hashing modes must return the original non-ASCII text, and the cipher must
                // differ from it.
                string cipher = TSAUtils.Encrypt("p@ss wörd", useHashing);
                Assert.NotEqual("p@ss wörd", cipher);
                Assert.Equal("p@ss wörd", TSAUtils.Decrypt(cipher, useHashing));
            }
        }

        [Fact]
        public void EphemeralPortsReadBackWhatWasSet()
        {
            Assert.True(TSAUtils.setEphemeralPorts(50000, 10000, TSAConstants.PROTO_UDP));
            Assert.Equal(50000, TSAUtils.getEphemeralPorts(TSAConstants.CMD_START, TSAConstants.PROTO_UDP));
            Assert.Equal(10000, TSAUtils.getEphemeralPorts(TSAConstants.CMD_RANGE, TSAConstants.PROTO_UDP));

            // A protocol other than the known ones is refused: setting returns false and reading
            // throws ArgumentException.
            Assert.False(TSAUtils.setEphemeralPorts(50000, 10000, "tcp;rm"));
            Assert.Throws<ArgumentException>(() => TSAUtils.getEphemeralPorts(TSAConstants.CMD_START, "tcp;rm"));
        }

        /// <summary>
        /// The range is inclusive: 1000..1999 holds 1000 ports, so 7 open is 0.7 percent, shown as
        /// 1 and not cut to 0, and 500 is 50; 1000..1099 holds 100 ports, so 99 and 100 give 99 and
        /// 100.
        /// </summary>
        [Theory]
        [InlineData(1000, 1999, 7, 500, "1", "50")]
        [InlineData(1000, 1099, 99, 100, "99", "100")]
        public void UsageIsWholePercentOfTheInclusiveRange(int start, int end, int openTcp, int openUdp, string tcpUsage, string udpUsage)
        {
            var row = new DisplayData(new TSAgentUserSessionInfo(4, start, end, openTcp, openUdp, true), new FMCUpdateInfo());
            Assert.Equal(tcpUsage, row.TCPPortsUsage);
            Assert.Equal(udpUsage, row.UDPPortsUsage);
            // An FMC update with no FMC leaves the row's server ID null.
            Assert.Null(row.RESTAPIServerID);
        }

        [Fact]
        public void DriverAddressesDecodeInTheirByteOrder()
        {
            // IPv4 is read from the value's high byte down: 0xC0A80001 gives 192.168.0.1.
            var v4 = new IPV4_PROXY { address = 0xC0A80001 };
            // Each IPv6 word is read from its low byte up: 0x000080FE gives fe80:0 and 0x04030201
            // gives 102:304.
            var v6 = new IPV6_PROXY { addr1 = 0x000080FE, addr2 = 0, addr3 = 0x04030201, addr4 = 0x08070605 };
            var port = new Port();
            var explicitPort = new ExplicitPort();

            port.addIPv4(v4);
            explicitPort.addIPv4(v4);
            Assert.Equal("192.168.0.1", port.ipAddress.ToString());
            Assert.Equal("192.168.0.1", explicitPort.ipAddress.ToString());

            // Adding an IPv6 address replaces the IPv4 one, and Port and ExplicitPort decode both
            // families the same way.
            port.addIPv6(v6);
            explicitPort.addIPv6(v6);
            Assert.Equal("fe80::102:304:506:708", port.ipAddress.ToString());
            Assert.Equal("fe80::102:304:506:708", explicitPort.ipAddress.ToString());
        }
    }
}
