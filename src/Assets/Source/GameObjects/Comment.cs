/*
 * Holds one comment: an id, author, date, message and color, plus a shared palette and a gray
 * default. toJSON writes the five values as strings into a ZALDATODataTypeJSON object. FromJSON
 * parses such text back through the string-based constructor. Colors travel as "r|g|b|a" text:
 * GetStringFromColor builds it and GetColorFromString reads it. A fresh comment gets a new GUID,
 * while one rebuilt from JSON keeps its stored uuid, so a round trip preserves identity.
 */
using System;
using DORDANOR.Utilities.Singletons;
using UnityEngine;
using Assets.Source.Managers;
using Assets.DataType;

namespace Assets.Source.GameObjects
{
    public class Comment
    {
        #region Member Variables
        private static Color defaultColor = Color.gray;
        /// <summary>
        /// Five fixed colors exposed through Colors; the getter returns this same array, so
        /// changing an element changes it for every caller.
        /// </summary>
        private static Color[] colors =  {
            new Color(0.89f, 0.23f, 0.23f), new Color(0.17f, 0.44f, 0.66f), 
            new Color(0.21f, 0.54f, 0.2f), new Color(0.84f, 0.4f, 0.11f),  
            new Color(0.58f, 0.36f, 0.62f)
        };
        private string uuid;
        private string author;
        private string date;
        private string message;
        private Color color;
        #endregion Member Variables

        #region Constructors and destructors

        /// <summary>
        /// Gives each new comment a random GUID string as its id.
        /// </summary>
        public Comment(string author, string date, string message, Color color)
        {
            uuid = Guid.NewGuid().ToString();
            this.author = author;
            this.date = date;
            this.message = message;
            this.color = color;
        }

        /// <summary>
        /// Used by FromJSON: keeps the given uuid and turns the stored color text back into a
        /// Color.
        /// </summary>
        public Comment(string uuid, string author, string date, string message, string color)
        {
            this.uuid = uuid;
            this.author = author;
            this.date = date;
            this.message = message;
            this.color = GetColorFromString(color);
        }
        #endregion Constructors and destructors

        #region Properties
        public static Color DefaultColor { get { return defaultColor; }}

        public static Color[] Colors { get { return colors; } }

        public string UUID { get { return uuid;} }

        public string Author { get { return author; } }

        public string Date { get { return date; } }

        public string Message { get { return message; } }

        public Color Color { get { return color; } }
        #endregion Properties

        public ZALDATODataTypeJSON toJSON()
        {
            ZALDATODataTypeJSON json = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT);
            json.setValueById("uuid", UUID);
            json.setValueById("author", Author);
            json.setValueById("date", Date);
            json.setValueById("message", Message);
            json.setValueById("color", GetStringFromColor(Color));

            return json;
        }

        public static Comment FromJSON(string json)
        {
            // The whole text is parsed first, then the five fields are read by key from the
            // resulting node.
            ZALDATODataTypeJSON dtJson = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT);
            dtJson.Parse(json);

            string uuid = (string)dtJson.mJSONNode["uuid"];
            string author = (string)dtJson.mJSONNode["author"];
            string date = (string)dtJson.mJSONNode["date"];
            string message = (string)dtJson.mJSONNode["message"];
            string color = (string)dtJson.mJSONNode["color"];

            Comment comment = new Comment(uuid, author, date, message, color);

            return comment;
        }

        /// <summary>
        /// Joins the four channels with '|', e.g. red 1, green 0.5, blue 0, alpha 1 gives
        /// "1|0.5|0|1"; GetColorFromString splits on the same separator.
        /// </summary>
        public static string GetStringFromColor(Color color)
        {
            return color.r.ToString() + "|" + color.g.ToString() + "|" + color.b.ToString() + "|" + color.a.ToString();
        }

        public static Color GetColorFromString(string color)
        {
            // Anything that doesn't split into exactly four parts, such as "1|0|0", yields the
            // default gray unchanged.
            string[] split = color.Split('|');
            if(split.Length != 4)
            {
                return defaultColor;
            }

            // These defaults are overwritten by every TryParse call, which sets its output to 0
            // when a part is not a number, so "1|x|0|1" becomes (1, 0, 0, 1), not gray green.
            float r = defaultColor.r;
            float g = defaultColor.g;
            float b = defaultColor.b;
            float a = defaultColor.a;
            try
            {
                float.TryParse(split[0], out r);
                float.TryParse(split[1], out g);
                float.TryParse(split[2], out b);
                float.TryParse(split[3], out a);
            }
            catch(Exception e)
            {
                Debug.Log(e.Message);
            }

            return new Color(r, g, b, a);
        }
    }
}
