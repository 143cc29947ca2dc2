/*
 * Holds the shared lookup tables for recording a match: the enums for game sections, event types,
 * subtypes and match types, and static lists of result strings and event templates that are built
 * lazily. resultTypes and events fill themselves on the first read while empty. After that, every
 * caller gets the same list instance, so an edit made through one caller is seen by all of them.
 * pointEvents, faultEvents and otherEvents build a new filtered list on each call, but the RPEvent
 * objects inside are the shared templates.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ZenneBex.Classes
{
    public class RPArea
    {
        public int sent { get; set; } = 0;
        public string arename = "";
        public string areaddress = "";
        public int areid;
    }

    public static class RPConst
    {
        private static List<string> _resultTypes = new List<string>();
        /// <summary>
        /// Even values are playing parts and each odd AFTER_ value is the pause that follows.
        /// RPEvent halves a section to get a period number, so the values must stay paired this
        /// way.
        /// </summary>
        public enum GAME_SECTION
        {
            GAME_START = 0,
            BEFORE_START = 1,
            FIRST = 2,
            AFTER_FIRST = 3,
            SECOUND = 4,
            AFTER_SECOUND = 5,
            HALF_EXTRA = 6,
            AFTER_HALF_EXTRA = 7,
            THIRD = 8,
            AFTER_THIRD = 9,
            FOURTH = 10,
            AFTER_FOURTH = 11,
            OT1 = 12,
            AFTER_OT1 = 13,
            OT2 = 14,
            AFTER_OT2 = 15,
            OT3 = 16,
            AFTER_OT3 = 17,
            OT4 = 18,
            AFTER_OT4 = 19,
            OT5 = 20,
            AFTER_OT5 = 21,
            OT6 = 22,
            AFTER_OT6 = 23,
            GAME_END = 24,
            END = 25,
        }

        /// <summary>
        /// Numbering starts at 1, so an RPEvent whose type_id is never set holds 0 and matches no
        /// member.
        /// </summary>
        public enum TYPES
        {
            SCORE = 1,
            FAULT = 2,
            TIMEOUT = 3,
            FIELD = 4,
            FIGHT = 5,
            TOSSING = 6,
            HCC = 7
        }

        /// <summary>
        /// For the three plain score kinds the number equals the points scored. The event templates
        /// also store those points in value, and ONEPLUS_SCORE carries 0 there.
        /// </summary>
        public enum SUBTYPES
        {
            THREE_SCORE = 3,
            TWO_SCORE = 2,
            ONE_SCORE = 1,
            ONEPLUS_SCORE = 4,
            PERSONAL_FAULT = 5,
            TECHNICAL_FAULT = 6,
            OFFENSIVE_FAULT = 7,
            DISQUALIFYING_FAULT = 8,
            UNSPORTSMANLIKE_FAULT = 9,
            DOUBLE_FAULT = 10,
            COACH_FAULT = 11,
            BENCH_FAULT = 12,
            GD_FAULT = 13,
            DM_FAULT = 14,
            V_FAULT = 15
        }

        public enum MATCH_TYPE
        {
            NORMAL = 1,
            U20 = 2,
            U14 = 3,
            U11 = 4,
            KANGO = 5
        }

        /// <summary>
        /// Uses the same numbers 1 to 5 as MATCH_TYPE, so casting one enum to the other pairs each
        /// match type with its name here.
        /// </summary>
        public enum MATCH_TYPE_NAMES
        {
            NORMÁL = 1,
            U20 = 2,
            SERDÜLŐ = 3,
            GYERMEK = 4,
            KENGURU = 5,
        }
        /// <summary>
        /// Entry 0 is the AcceptEndResult resource text and seven fixed score strings follow, eight
        /// entries in all. That resource key must exist: if it is missing, _resultEnd stays null
        /// and ToString throws. Once filled, the list is never rebuilt.
        /// </summary>
        public static List<string> resultTypes
        {
            get
            {
                if (_resultTypes.Count == 0)
                {
                    App.AppResources.TryGetValue("AcceptEndResult", out object _resultEnd);
                    _resultTypes.Add(_resultEnd.ToString());
                    _resultTypes.Add("0-0");
                    _resultTypes.Add("0-0 győztes a hazai csapat");
                    _resultTypes.Add("0-0 győztes a vendég csapat");
                    _resultTypes.Add("2-0");
                    _resultTypes.Add("0-2");
                    _resultTypes.Add("20-0");
                    _resultTypes.Add("0-20");
                }
                return _resultTypes;
            }
        }

        private static List<RPEvent> _events = new List<RPEvent>();

        /// <summary>
        /// Holds twenty-two templates: four score kinds, fourteen faults and four other types.
        /// Personal fault appears four times, with subValue 0 to 3. The faults carry
        /// applicationOrder 0 to 13 in list order, while the other entries keep 0. Changing an item
        /// here changes the template for every reader.
        /// </summary>
        public static List<RPEvent> events
        {
            get
            {
                if (_events.Count == 0)
                {
                    _events.Add(new RPEvent { type_id = TYPES.SCORE, subType_id = SUBTYPES.THREE_SCORE, value = 3, subValue = 0 });
                    _events.Add(new RPEvent { type_id = TYPES.SCORE, subType_id = SUBTYPES.TWO_SCORE, value = 2, subValue = 0 });
                    _events.Add(new RPEvent { type_id = TYPES.SCORE, subType_id = SUBTYPES.ONE_SCORE, value = 1, subValue = 0 });
                    _events.Add(new RPEvent { type_id = TYPES.SCORE, subType_id = SUBTYPES.ONEPLUS_SCORE, value = 0, subValue = 0 });
                    _events.Add(new RPEvent { type_id = TYPES.FAULT, subType_id = SUBTYPES.PERSONAL_FAULT, value = 0, subValue = 0, applicationOrder = 0 });
                    _events.Add(new RPEvent { type_id = TYPES.FAULT, subType_id = SUBTYPES.PERSONAL_FAULT, value = 0, subValue = 1, applicationOrder = 1 });
                    _events.Add(new RPEvent { type_id = TYPES.FAULT, subType_id = SUBTYPES.PERSONAL_FAULT, value = 0, subValue = 2, applicationOrder = 2 });
                    _events.Add(new RPEvent { type_id = TYPES.FAULT, subType_id = SUBTYPES.PERSONAL_FAULT, value = 0, subValue = 3, applicationOrder = 3 });
                    _events.Add(new RPEvent { type_id = TYPES.FAULT, subType_id = SUBTYPES.OFFENSIVE_FAULT, value = 0, subValue = 0, applicationOrder = 4 });
                    _events.Add(new RPEvent { type_id = TYPES.FAULT, subType_id = SUBTYPES.TECHNICAL_FAULT, value = 0, subValue = 0, applicationOrder = 5 });
                    _events.Add(new RPEvent { type_id = TYPES.FAULT, subType_id = SUBTYPES.UNSPORTSMANLIKE_FAULT, value = 0, subValue = 0, applicationOrder = 6 });
                    _events.Add(new RPEvent { type_id = TYPES.FAULT, subType_id = SUBTYPES.DOUBLE_FAULT, value = 0, subValue = 0, applicationOrder = 7 });
                    _events.Add(new RPEvent { type_id = TYPES.FAULT, subType_id = SUBTYPES.DISQUALIFYING_FAULT, value = 0, subValue = 0, applicationOrder = 8 });
                    _events.Add(new RPEvent { type_id = TYPES.FAULT, subType_id = SUBTYPES.GD_FAULT, value = 0, subValue = 0, applicationOrder = 9 });
                    _events.Add(new RPEvent { type_id = TYPES.FAULT, subType_id = SUBTYPES.BENCH_FAULT, value = 0, subValue = 0, applicationOrder = 10 });
                    _events.Add(new RPEvent { type_id = TYPES.FAULT, subType_id = SUBTYPES.COACH_FAULT, value = 0, subValue = 0, applicationOrder = 11 });
                    _events.Add(new RPEvent { type_id = TYPES.FAULT, subType_id = SUBTYPES.DM_FAULT, value = 0, subValue = 0, applicationOrder = 12 });
                    _events.Add(new RPEvent { type_id = TYPES.FAULT, subType_id = SUBTYPES.V_FAULT, value = 0, subValue = 0, applicationOrder = 13 });
                    // These four entries set no subType_id, so it stays 0. TYPES.HCC has no
                    // template in this list.
                    _events.Add(new RPEvent { type_id = TYPES.FIELD, value = 0, subValue = 0 });
                    _events.Add(new RPEvent { type_id = TYPES.FIGHT, value = 0, subValue = 0 });
                    _events.Add(new RPEvent { type_id = TYPES.TIMEOUT, value = 0, subValue = 0 });
                    _events.Add(new RPEvent { type_id = TYPES.TOSSING, value = 0, subValue = 0 });
                }
                return _events;
            }
        }

        public static List<RPEvent> pointEvents
        {
            get
            {
                // Yields three, two, one and one-plus scoring in that order. The list is new on
                // each call, but its items are the shared templates.
                return events.Where(a => a.type_id == TYPES.SCORE).ToList();
            }
        }

        public static List<RPEvent> faultEvents
        {
            get
            {
                // The result comes out in rising applicationOrder, because the faults were added
                // in that order.
                return events.Where(a => a.type_id == TYPES.FAULT).ToList();
            }
        }
        public static List<RPEvent> otherEvents
        {
            get
            {
                // Returns FIELD, FIGHT, TIMEOUT and TOSSING, in that order.
                return events.Where(a => a.type_id != TYPES.FAULT && a.type_id != TYPES.SCORE).ToList();
            }
        }
    }
}
