using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using DRAVEVIA.CIU.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DRAVEVIA.CIU.Message
{
    /// <summary>
    /// A message of the work-system links (WMS), carried as one JSON text:
    /// {"Gtosplus_ops_header": {...}, "Gtosplus_ops_body": {...}}. The body's class follows the
    /// header's trans id: WmsMsgBody_Input_X or WmsMsgBody_Output_X for trans id X.
    /// </summary>
    public class WmsMsg : MsgBase
    {
        private static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        private static readonly Dictionary<string, Type> s_BodyTypes = typeof(WmsMsgBody).Assembly.GetTypes()
            .Where(t => typeof(WmsMsgBody).IsAssignableFrom(t) && !t.IsAbstract)
            .ToDictionary(t => t.Name.Split('_')[2], t => t, StringComparer.Ordinal);

        public WmsMsgHeader Gtosplus_ops_header { get; set; }

        public WmsMsgBody Gtosplus_ops_body { get; set; }

        public override string GetTransId()
        {
            return Gtosplus_ops_header?.Trans_id;
        }

        public string GetEqptId()
        {
            return Gtosplus_ops_body?.Eqpt_id;
        }

        public string GetEqptName()
        {
            return Gtosplus_ops_body?.Eqpt_m;
        }

        /// <summary>
        /// The JSON text on one line; fields left null are left out.
        /// </summary>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(new { Gtosplus_ops_header, Gtosplus_ops_body }, s_Settings);
        }

        public string ToMessageString()
        {
            return Serialize();
        }

        /// <summary>
        /// Reads a JSON text; null when it is not JSON, lacks the header or body, or names an
        /// unknown trans id. Property names are matched without regard to case.
        /// </summary>
        public static WmsMsg TryDeserialize(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            try
            {
                var envelope = JsonConvert.DeserializeObject<Envelope>(text);
                var transId = envelope?.Gtosplus_ops_header?.Trans_id;
                if (envelope.Gtosplus_ops_body == null || transId == null || !s_BodyTypes.TryGetValue(transId, out var type))
                {
                    return null;
                }
                return new WmsMsg { Gtosplus_ops_header = envelope.Gtosplus_ops_header, Gtosplus_ops_body = (WmsMsgBody)envelope.Gtosplus_ops_body.ToObject(type) };
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Stamps the header just before sending: the event class, an event id made of the
        /// equipment id and the time to the millisecond, and the time itself.
        /// </summary>
        public void SetEventInfo(string eventClass, string eqptId, DateTime time)
        {
            if (Gtosplus_ops_header == null)
            {
                Gtosplus_ops_header = new WmsMsgHeader();
            }
            Gtosplus_ops_header.Event_class_c = eventClass;
            Gtosplus_ops_header.Event_id = eqptId + time.ToString("yyyyMMddHHmmssfff");
            Gtosplus_ops_header.Event_dt = time.ToString("yyyy-MM-dd HH:mm:ss.fff");
            DateTime = time;
        }

        /// <summary>
        /// Checks a received message, in this order: the body is there, its equipment id is
        /// eqptId, its trolley type is trolleyType (only when trolleyType is not empty), and every
        /// field the body marks [Required] has a value. The reason names the first field that
        /// fails and its value, as CreateInvalidMessage words it.
        /// </summary>
        public bool Validate(string eqptId, string trolleyType, out string reason)
        {
            var body = Gtosplus_ops_body;
            if (body == null)
            {
                return Invalid("gtosplus_ops_body", string.Empty, out reason);
            }
            if (body.Eqpt_id != eqptId)
            {
                return Invalid("eqpt_id", body.Eqpt_id, out reason);
            }
            if (!string.IsNullOrEmpty(trolleyType) && body.Trolley_type_c != trolleyType)
            {
                return Invalid("trolley_type_c", body.Trolley_type_c, out reason);
            }
            foreach (var property in body.GetType().GetProperties())
            {
                if (property.IsDefined(typeof(RequiredAttribute), true) && string.IsNullOrWhiteSpace(property.GetValue(body) as string))
                {
                    return Invalid(property.Name.ToLowerInvariant(), (string)property.GetValue(body), out reason);
                }
            }
            reason = string.Empty;
            return true;
        }

        private bool Invalid(string field, string value, out string reason)
        {
            reason = CreateInvalidMessage(field, value ?? string.Empty);
            return false;
        }

        /// <summary>
        /// One line naming the header identifiers, the equipment, and the field that failed with
        /// its value (MsgUtils words it).
        /// </summary>
        public string CreateInvalidMessage(string field, string value)
        {
            return DRAVEVIA.CIU.Contexts.MsgUtils.CreateInvalidMessage(this, field, value);
        }

        private class Envelope
        {
            public WmsMsgHeader Gtosplus_ops_header { get; set; }

            public JObject Gtosplus_ops_body { get; set; }
        }
    }

    /// <summary>
    /// Who sent a WMS message and which message it is. SetEventInfo fills the event fields.
    /// </summary>
    public class WmsMsgHeader
    {
        public string Source_m { get; set; }

        public string Event_class_c { get; set; }

        public string Event_id { get; set; }

        public string Event_dt { get; set; }

        public string Trans_id { get; set; }

        public string Status_c { get; set; }
    }

    /// <summary>
    /// Root of every WMS body: the equipment it concerns and, for trolley messages, the trolley
    /// ("P" primary, "S" secondary). Input bodies name their required fields with [Required]
    /// and turn themselves into the ACCS task the PLC receives.
    /// </summary>
    public abstract class WmsMsgBody
    {
        [JsonProperty(Order = -4)]
        public string Eqpt_m { get; set; }

        [JsonProperty(Order = -3)]
        public string Eqpt_id { get; set; }

        [JsonProperty(Order = -2)]
        public string Trolley_type_c { get; set; }

        /// <summary>
        /// The ACCS task for the PLC; a body the PLC takes no task for throws.
        /// </summary>
        public virtual AccsMsg CreateAccsMessage()
        {
            throw new MessageInvalidException($"{GetType().Name} is not an instruction for the crane.");
        }

        /// <summary>
        /// A code or number sent as text, read for the PLC: empty text is 0.
        /// </summary>
        protected static int Number(string field, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return 0;
            }
            if (!int.TryParse(value, out var number))
            {
                throw new MessageInvalidException($"error_field:{field.ToLowerInvariant()},error_field_value:{value} is not a number.");
            }
            return number;
        }
    }
}
