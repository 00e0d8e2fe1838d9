/*
 * Tests that the client throws on bad send and update arguments, that boundary values pass, and
 * that a fault from the service reaches the caller. Each test gets its own client from the base
 * class, which has already opened the stub host. Most sends go through the local Send helper. It
 * changes one argument from a valid baseline of "Jam", OkAcknowledge, priority 1 and Hint. Where a
 * call is rejected, the test then checks GetMessagesStates, and an empty result shows the client
 * stored no message.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Cyretix.As.Oib.DisplayService.Contracts.Data;
using Cyretix.As.Oib.DisplayService.Contracts.Data.Types;
using Cyretix.As.Oib.DisplayService.Contracts.Faults;
using Cyretix.As.Oib.DisplayService.Proxy.Architecture.Objects;
using Xunit;

namespace Cyretix.As.Oib.DisplayService.Proxy.Tests
{
    /// <summary>
    /// The checks the client makes before a send or an update reaches the service, and a fault
    /// coming back from it.
    /// </summary>
    public class ParameterRulesTests : StubServiceTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own client, which the
        /// base class tracks and disposes.
        /// </summary>
        private readonly DisplayServiceClient _client;

        public ParameterRulesTests()
        {
            _client = NewClient();
        }

        /// <summary>
        /// Always targets Line1/Station1 with a null third argument and the flag set to false; the
        /// answers are copied into a new list.
        /// </summary>
        private void Send(string text, AcknowledgementType acknowledgement, int priority, SeverityLevel severity,
                          params Answer[] answers)
        {
            _client.SendMessageByStationPath("Line1/Station1", text, null, acknowledgement, false, priority, severity,
                                             new List<Answer>(answers));
        }

        /// <summary>
        /// Builds one answer whose sub-answers are plain answers added to SubAnswersNew, so the
        /// tests can shape the tree inline.
        /// </summary>
        private static Answer Answer(string text, params string[] subAnswers)
        {
            var answer = new Answer {AnswerText = text};
            foreach (var subAnswer in subAnswers)
            {
                answer.SubAnswersNew.Add(new Answer {AnswerText = subAnswer});
            }

            return answer;
        }

        [Fact]
        public void CheckMessage_RejectsAnInvalidMessageBeforeItIsSent()
        {
            // Each call breaks one rule: empty text, acknowledgement value 3, priority -1 or 101,
            // severity NoSet, or an answer with empty text.
            Assert.Throws<ArgumentException>(() => Send("", AcknowledgementType.OkAcknowledge, 1, SeverityLevel.Hint));
            Assert.Throws<ArgumentException>(() => Send("Jam", (AcknowledgementType)3, 1, SeverityLevel.Hint));
            Assert.Throws<ArgumentException>(() => Send("Jam", AcknowledgementType.OkAcknowledge, -1, SeverityLevel.Hint));
            Assert.Throws<ArgumentException>(() => Send("Jam", AcknowledgementType.OkAcknowledge, 101, SeverityLevel.Hint));
            Assert.Throws<ArgumentException>(() => Send("Jam", AcknowledgementType.OkAcknowledge, 1, SeverityLevel.NoSet));
            Assert.Throws<ArgumentException>(() => Send("Jam", AcknowledgementType.YesNo, 1, SeverityLevel.Hint, Answer("")));
            // Sub-answers on only one of two answers are rejected, while the next test accepts
            // sub-answers on both.
            Assert.Throws<ArgumentException>(() => Send("Jam", AcknowledgementType.YesNo, 1, SeverityLevel.Hint,
                                                        Answer("Yes", "Now"), Answer("No")));

            Assert.Empty(_client.GetMessagesStates());
        }

        [Fact]
        public void CheckMessage_AcceptsThePriorityBoundsAndSubAnswersOnAllAnswers()
        {
            // Priorities 0 and 100 both pass, so the allowed range for a send is 0 to 100
            // inclusive.
            Send("Jam", AcknowledgementType.OkNotAcknowledge, 0, SeverityLevel.Information);
            Send("Jam", AcknowledgementType.YesNo, 100, SeverityLevel.Error, Answer("Yes", "Now"), Answer("No", "Later"));

            Assert.Equal(2, _client.GetMessagesStates().Count);
        }

        [Fact]
        public void Sends_RejectMissingViewersAndPaths()
        {
            // Assert.Throws checks the exact type, so these path and viewer checks throw a plain
            // Exception, not an ArgumentException.
            Assert.Throws<Exception>(() => _client.SendMessageExplicit(new List<ViewerRegistration>(), "Jam", null,
                                                                       AcknowledgementType.OkAcknowledge, false, 1, SeverityLevel.Hint));
            Assert.Throws<Exception>(() => _client.SendMessageExplicit((ViewerRegistration)null, "Jam", null,
                                                                       AcknowledgementType.OkAcknowledge, false, 1, SeverityLevel.Hint));
            Assert.Throws<Exception>(() => _client.SendMessageByStationPath("", "Jam", null,
                                                                            AcknowledgementType.OkAcknowledge, false, 1, SeverityLevel.Hint));
            // The longer overload is checked with a null station path.
            Assert.Throws<Exception>(() => _client.SendMessageByStationPath(null, 1, "Jam", null, AcknowledgementType.OkAcknowledge,
                                                                            false, 1, SeverityLevel.Hint, null, null, -1, false));
            Assert.Throws<Exception>(() => _client.SendMessageByLinePathFirstStation("", "Jam", null,
                                                                                     AcknowledgementType.OkAcknowledge, false, 1, SeverityLevel.Hint));
            Assert.Throws<Exception>(() => _client.SendMessageByLinePathAllStations("", "Jam", null,
                                                                                    AcknowledgementType.OkAcknowledge, false, 1, SeverityLevel.Hint));
            Assert.Throws<Exception>(() => _client.SendMessageByLinePathNoStations(null, "Jam", null, AcknowledgementType.OkAcknowledge,
                                                                                   false, 1, SeverityLevel.Hint, null, null, -1, false));

            Assert.Empty(_client.GetMessagesStates());
        }

        [Fact]
        public void UpdateMessageEx_ChecksGuidTextPriorityAndSeverity()
        {
            var id = Send(_client, "Jam");

            // A malformed id fails with a plain Exception, while the field checks below throw
            // ArgumentException.
            Assert.Throws<Exception>(() => _client.UpdateMessage("not a guid", "Jam"));
            Assert.Throws<ArgumentException>(() => _client.UpdateMessage(id, ""));
            // Priority -2 is rejected here, but -1 is accepted in the UpdateMessageEx call further
            // down.
            Assert.Throws<ArgumentException>(() => _client.UpdateMessage(id, "Jam", null, -2));
            Assert.Throws<ArgumentException>(() => _client.UpdateMessage(id, "Jam", null, 101));
            Assert.Throws<ArgumentException>(() => _client.UpdateMessageEx(id, "Jam", null, null, 1, (SeverityLevel)5));

            // Null text, priority -1 and NoSet pass together and return a result; the stored text
            // stays "Jam", so null text leaves it unchanged.
            Assert.NotEmpty(_client.UpdateMessageEx(id, null, null, null, -1, SeverityLevel.NoSet));
            Assert.Equal("Jam", _client.GetMessageStates(id).MessageText);
        }

        [Fact]
        public void DisplayServiceFault_ReachesTheCallerAndTheClientGoesOn()
        {
            // Line3 is not among the viewers the stub hosts, so the stub returns a
            // DisplayServiceFault whose reason names StationPath.
            var fault = Assert.Throws<FaultException<DisplayServiceFault>>(() => _client.SendMessageByStationPath(
                "Line3/Station1", "Jam", null, AcknowledgementType.OkAcknowledge, false, 1, SeverityLevel.Hint));

            Assert.Contains("StationPath", fault.Detail.Reason);
            // After the fault, the same client can still list all six viewer registrations.
            Assert.Equal(Viewers.Length, _client.GetAllViewerRegistrations().Count);
        }
    }
}
