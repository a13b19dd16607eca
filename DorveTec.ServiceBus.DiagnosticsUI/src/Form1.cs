/*
 * Each button handler builds one diagnostic message tagged with a fresh GUID, sends it through a
 * client created for that click alone, and reports the outcome in a message box. The one-way
 * handlers only confirm submission, while the two-way and scatter-gather handlers wait for replies
 * on the UI thread before reporting. No state is shared between handlers, so clicks are
 * independent of one another.
 */
using DorveTec.ServiceBus.Client;
using DorveTec.ServiceBus.Types.Diagnostics_v1_0;
using System;
using System.Windows.Forms;

namespace DorveTec.ServiceBus.DiagnosticsUI
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            // Wires every button's Click event to the handlers below, so it must run before the
            // form is shown.
            InitializeComponent();
        }

        private void oneWaySuccessMessageButton_Click(object sender, EventArgs e)
        {
            // A new GUID per click makes each submission distinguishable, and the same string is
            // echoed in the message box for matching against logs.
            string requestId = Guid.NewGuid().ToString();

            var request = new OneWaySuccessMessage { MessageID = requestId };

            // Default endpoint is the configured Service Bus endpoint
            var client = new MessagingClient<OneWaySuccessMessage>();

            // Send returns nothing here, so the message box confirms submission only, not how the
            // message was processed.
            client.Send(request);

            MessageBox.Show(String.Format("Message {0} submitted", requestId));
        }

        private void oneWayFailAlwaysMessageButton_Click(object sender, EventArgs e)
        {
            string requestId = Guid.NewGuid().ToString();

            // Same flow as the success handler; only the message type differs, so any different
            // outcome is decided after the send, not here.
            var request = new OneWayFailAlwaysMessage { MessageID = requestId };

            // Default endpoint is the configured Service Bus endpoint
            var client = new MessagingClient<OneWayFailAlwaysMessage>();

            client.Send(request);

            MessageBox.Show(String.Format("Message {0} submitted", requestId));
        }

        private void deadLetterOnFirstAttemptButton_Click(object sender, EventArgs e)
        {
            string requestId = Guid.NewGuid().ToString();

            // Same flow again with another message type; nothing in this handler reacts to
            // dead-lettering.
            var request = new OneWayDeadLetterFirstAttemptMessage { MessageID = requestId };

            // Default endpoint is the configured Service Bus endpoint
            var client = new MessagingClient<OneWayDeadLetterFirstAttemptMessage>();

            client.Send(request);

            MessageBox.Show(String.Format("Message {0} submitted", requestId));
        }

        private void oneWayRetryThenFailMessageButton_Click(object sender, EventArgs e)
        {
            string requestId = Guid.NewGuid().ToString();

            var request = new OneWayRetryThenFailMessage { MessageID = requestId };

            // Default endpoint is the configured Service Bus endpoint
            var client = new MessagingClient<OneWayRetryThenFailMessage>();

            client.Send(request);

            MessageBox.Show(String.Format("Message {0} submitted", requestId));
        }

        private void oneWayRetryThenSucceedMessageButton_Click(object sender, EventArgs e)
        {
            string requestId = Guid.NewGuid().ToString();

            var request = new OneWayRetryThenSucceedMessage { MessageID = requestId };

            // Default endpoint is the configured Service Bus endpoint
            var client = new MessagingClient<OneWayRetryThenSucceedMessage>();

            client.Send(request);

            MessageBox.Show(String.Format("Message {0} submitted", requestId));

        }

        private void twoWaySuccessMessageButton_Click(object sender, EventArgs e)
        {
            var requestId = Guid.NewGuid().ToString();

            var request = new TwoWaySuccessRequest { MessageID = requestId };

            var client = new SessionRequestResponseMessagingClient<TwoWaySuccessRequest, TwoWaySuccessResponse>("SessionRequestResponseClient");

            // Blocks the UI thread until a reply arrives; any exception is not caught here and
            // leaves the click handler.
            var response = client.SendRequestResponse(request);

            // Reports the response's own MessageID rather than requestId, so a mismatched reply
            // would show a different ID.
            MessageBox.Show(String.Format("Message {0} response received", response.MessageID));
        }


        private void scatterGatherSuccessButton_Click(object sender, EventArgs e)
        {
            var requestId = Guid.NewGuid().ToString();

            var request = new ScatterGatherSuccessRequest { MessageID = requestId };

            var client = new SessionScatterGatherMessagingClient<ScatterGatherSuccessRequest, ScatterGatherSuccessResponse>("ScatterGatherClient");

            // Also blocks the UI thread until the call returns, and only the NoResponses count of
            // the result is reported.
            var responses = client.SendScatterGather(request, 1);

            MessageBox.Show(String.Format("Message {0}  returned {1} responses", requestId, responses.NoResponses));
        }

        private void twoWayAlwaysFailSessionButton_Click(object sender, EventArgs e)
        {
            var requestId = Guid.NewGuid().ToString();

            var request = new TwoWayAlwaysFailRequest { MessageID = requestId };

            // Object is the response type because no successful reply is expected from this
            // request.
            var client = new SessionRequestResponseMessagingClient<TwoWayAlwaysFailRequest, Object>("SessionRequestResponseClient");

            try
            {
                var response = client.SendRequestResponse(request);

                // Reaching this line means a reply came back; the response object itself is
                // formatted, not a field of it.
                MessageBox.Show(String.Format("Message {0} received a response.  This is incorrect!", response));
            }
            catch (ApplicationException ae)
            {
                MessageBox.Show(String.Format("Error: {0}", ae.Message));
            }
        }

        private void oneWayRoutingSuccessMessageButton_Click(object sender, EventArgs e)
        {
            string requestId = Guid.NewGuid().ToString();

            var request = new OneWaySuccessMessage { MessageID = requestId };

            // This client looks up the message type's RoutingKey in the routing section
            var client = new SimpleServiceBusClient("RoutingClient");

            // Sends the same message type as the first handler, so the only difference between the
            // two is the client used.
            client.Send(request);

            MessageBox.Show(String.Format("Message {0} submitted", requestId));
        }
    }
}
