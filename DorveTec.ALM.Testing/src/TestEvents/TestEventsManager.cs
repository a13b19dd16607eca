using System;
using System.Collections.Generic;
using System.Linq;
using System.Messaging;

namespace DorveTec.ALM.Testing.TestEvents
{
    /// <summary>
    /// Records test events as labelled messages on a local private queue and checks them later; the
    /// queue must already exist.
    /// </summary>
    public class TestEventsManager
    {
        /// <summary>
        /// Event names are stored as the message label and details as the body.
        /// </summary>
        const string QueueName = @".\private$\TestEvents";

        /// <summary>
        /// Record an event on the message queue
        /// </summary>
        /// <param name="action">Action that was performed</param>
        /// <param name="details">Details about the action that was performed</param>
        public static void Record(string action, string details)
        {
            using (var messageQueue = new MessageQueue(QueueName))
            {
                var message = new Message { Label = action, Body = details };
            
                messageQueue.Send(message);
            }
        }

        /// <summary>
        /// Delete all the event in the queue
        /// </summary>
        public static void CleanAll()
        {
            using (var messageQueue = new MessageQueue(QueueName))
            {
                messageQueue.Purge();
            }
        }

        /// <summary>
        /// Determines if the next event in the queue is the one expected
        /// </summary>
        /// <param name="action">Action that was performed</param>
        /// <param name="removeEventFromList">If the event was found, remove it from the queue or leave in the queue</param>
        /// <param name="secondsToWait">Timeout in seconds after which stop looking for the event</param>
        /// <returns>True if the event is the next event otherwise False</returns>
        public static bool IsEventNext(string action, bool removeEventFromList, int secondsToWait)
        {
            var found = false;
            using (var messageQueue = new MessageQueue(QueueName))
            {
                try
                {
                    // Peek waits up to secondsToWait for a message and throws IOTimeout if the queue
                    // stays empty.
                    var message = messageQueue.Peek(new TimeSpan(0, 0, secondsToWait));
                    if (message != null)
                        found = message.Label == action;

                    if (found)
                    {
                        if (removeEventFromList)
                        {
                            // Receive takes the head of the queue, which is assumed to still be the
                            // peeked message.
                            messageQueue.Receive();
                        }
                    }
                }
                catch (MessageQueueException e)
                {
                    // A timeout means the queue stayed empty, reported as not found; other queue
                    // errors are rethrown.
                    if (e.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
                    {
                        return false;
                    }
                    else
                    {
                        throw;
                    }
                }

                return found;
            }
        }

        /// <summary>
        /// Look for the expected event in the list
        /// </summary>
        /// <param name="action">Action that was performed</param>
        /// <param name="timeoutSeconds">Timeout after which stop looking for the event</param>
        /// <returns>True if the event is in the queue, otherwise false</returns>
        public static bool EventIsInList(string action, int timeoutSeconds)
        {
            bool finished = false;
            var timeoutTime = DateTime.Now.AddSeconds(timeoutSeconds);
            using (var messageQueue = new MessageQueue(QueueName))
            {
                // One enumerator is kept for the whole wait; once it reaches the end, later MoveNext
                // calls still see messages that arrive behind it.
                MessageEnumerator messageEnumerator = messageQueue.GetMessageEnumerator2();
                do
                {
                    // This loop runs with no pause until a match appears or the deadline passes.
                    while (messageEnumerator.MoveNext())
                    {
                        if (messageEnumerator.Current != null && messageEnumerator.Current.Label == action)
                        {
                            finished = true;
                            break;
                        }
                    }
                } while (!finished && DateTime.Now <= timeoutTime);
                return finished;
            }
        }

        /// <summary>
        ///     Look for the expected event in the list
        /// </summary>
        /// <param name="action">Action that was performed</param>
        /// <param name="timeoutSeconds">Timeout after which stop looking for the event</param>
        /// <param name="removeIfFound">If the event is found, remove it from the queue or leave in the queue</param>
        /// <returns>True if the event is in the queue, otherwise false</returns>
        public static bool EventIsInList(string action, int timeoutSeconds, bool removeIfFound)
        {
            bool finished = false;
            var timeoutTime = DateTime.Now.AddSeconds(timeoutSeconds);
            using (var messageQueue = new MessageQueue(QueueName))
            {
                MessageEnumerator messageEnumerator = messageQueue.GetMessageEnumerator2();
                do
                {
                    while (messageEnumerator.MoveNext())
                    {
                        Message message = messageEnumerator.Current; 
                        if (message != null && message.Label == action)
                        {
                            if (removeIfFound)
                            {
                                // The message is removed by Id, so other messages the enumerator has
                                // passed stay in the queue.
                                messageQueue.ReceiveById(message.Id);
                            }
                            finished = true;
                            break;
                        }
                    }
                } while (!finished && DateTime.Now <= timeoutTime);
                return finished;
            }
        }

        /// <summary>
        /// Determines if an event in inside the queue
        /// </summary>
        /// <param name="action">Action that was performed</param>
        /// <returns>True if the event is in the queue, otherwise false</returns>
        public static bool EventIsInList(string action)
        {
            
            // Scans the queue once with no waiting.
            using (var messageQueue = new MessageQueue(QueueName))
            {
                MessageEnumerator messageEnumerator = messageQueue.GetMessageEnumerator2();
                while (messageEnumerator.MoveNext())
                {
                    Message message = messageEnumerator.Current;
                    if (message != null && message.Label == action)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Look for an expected event in the list
        /// </summary>
        /// <param name="action">Action that was performed</param>
        /// <param name="timeoutSeconds">Timeout after which stop looking for the event</param>
        /// <param name="removeIfFound">If the event is found, remove it from the queue or leave in the queue</param>
        /// <returns>True if the event is in the queue, otherwise false</returns>
        public static bool EventIsInListStartsWith(string action, int timeoutSeconds = 120, bool removeIfFound = false)
        {
            bool finished = false;
            var timeoutTime = DateTime.Now.AddSeconds(timeoutSeconds);
            using (var messageQueue = new MessageQueue(QueueName))
            {
                MessageEnumerator messageEnumerator = messageQueue.GetMessageEnumerator2();
                do
                {
                    while (messageEnumerator.MoveNext())
                    {
                        Message message = messageEnumerator.Current;
                        // A message with a null label would throw here.
                        if (message != null && message.Label.StartsWith(action))
                        {
                            if (removeIfFound)
                            {
                                messageQueue.ReceiveById(message.Id);
                            }
                            finished = true;
                            break;
                        }
                    }
                } while (!finished && DateTime.Now <= timeoutTime);
                return finished;
            }
        }

        /// <summary>
        /// Determines if an expected amount of events are in the queue
        /// </summary>
        /// <param name="action">Action that was performed</param>
        /// <param name="expectedNoEvents">The number of expected events in the queue</param>
        /// <param name="removeEventsFromList">If true, the events will be removed from the queue</param>
        /// <returns>True if the expected number of events are in the queue, otherwise false</returns>
        public static bool CheckForExpectedEventsInQueue(string action, int expectedNoEvents, bool removeEventsFromList)
        {
            int foundEvents = 0;
            var eventsList = new List<string>();

            using (var messageQueue = new MessageQueue(QueueName))
            {
                // Counts every message with this exact label in one scan with no waiting.
                MessageEnumerator messageEnumerator = messageQueue.GetMessageEnumerator2();
                while (messageEnumerator.MoveNext())
                {
                    var message = messageEnumerator.Current;
                    if (message != null && message.Label == action)
                    {
                        foundEvents++;
                        eventsList.Add(message.Id);
                    }
                }

                // The count must match exactly; more events than expected also gives false and nothing
                // is removed.
                if (foundEvents == expectedNoEvents)
                {
                    if (removeEventsFromList)
                    {
                        foreach (var itemId in eventsList)
                        {
                            // Messages are removed only after the count matches, so a failed check
                            // leaves the queue unchanged.
                            messageQueue.ReceiveById(itemId);
                        }
                    }

                    return true;
                }

                return false;
            }
        }
    }
}
