/*
 * Resolves which messaging client and routing key apply to a message type, using
 * MessageTypeRoutingConfiguration. Two methods look the type up as an exact key, and two test each
 * configured messageType as a regular expression in order. Both kinds fall back to the section's
 * defaults when nothing matches.
 */
using System;
using DorveTec.ServiceBus.Client.Configuration;

namespace DorveTec.ServiceBus.Client.Routing
{
    public class MessageTypeRouter
    {
        /// <summary>
        /// With no routing section it returns an empty string. With a section but no element for
        /// the type, it returns the section default, which may be unset because that attribute is
        /// optional.
        /// </summary>
        public string GetMessageClientName(string messageType)
        {
            var section = MessageTypeRoutingConfiguration.Current;

            if (section == null)
            {
                return string.Empty;
            }

            var routeFound = section.MessageTypeRouting[messageType];

            if (routeFound == null)
            {
                return section.DefaultMessageClientName;
            }
            return routeFound.MessageClientName;
        }

        public string GetMessageRoutingKey(string messageType)
        {
            var section = MessageTypeRoutingConfiguration.Current;

            if (section == null)
            {
                return string.Empty;
            }

            var routeFound = section.MessageTypeRouting[messageType];

            if (routeFound == null)
            {
                return section.DefaultRoutingKey;
            }
            return routeFound.RoutingKey;
        }

        /// <summary>
        /// The first element in configuration order whose pattern matches wins. Regex.IsMatch is
        /// unanchored, so a pattern "Order" also matches "PurchaseOrderCreated"; use ^ and $ to
        /// match whole names. Unlike the exact methods, a null routing collection raises
        /// ApplicationException instead of returning an empty string.
        /// </summary>
        public string GetMessageClientNameUsingRegEx(string messageType)
        {
            var routes = MessageTypeRoutingConfiguration.Current.MessageTypeRouting;
            if (routes == null)
            {
                throw new ApplicationException(string.Format("There is no routing element for the message type {0}", messageType));
            }

            for (var i = 0; i < routes.Count; i++)
            {
                var routeElement = routes[i];
                if (System.Text.RegularExpressions.Regex.IsMatch(messageType, routeElement.MessageType))
                {
                    return routeElement.MessageClientName;
                }
            }

            return MessageTypeRoutingConfiguration.Current.DefaultMessageClientName;
        }

        /// <summary>
        /// Uses the same matching rules as GetMessageClientNameUsingRegEx and returns the matched
        /// element's RoutingKey.
        /// </summary>
        public string GetRoutingKeyUsingRegEx(string messageType)
        {
            var routes = MessageTypeRoutingConfiguration.Current.MessageTypeRouting;
            if (routes == null)
            {
                throw new ApplicationException(string.Format("There is no routing element for the message type {0}", messageType));
            }

            for (var i = 0; i < routes.Count; i++)
            {
                var routeElement = routes[i];
                if (System.Text.RegularExpressions.Regex.IsMatch(messageType, routeElement.MessageType))
                {
                    return routeElement.RoutingKey;
                }
            }

            return MessageTypeRoutingConfiguration.Current.DefaultRoutingKey;
        }
    }
}
