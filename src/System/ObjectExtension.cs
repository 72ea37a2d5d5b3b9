/*
 * Converts objects to and from JSON through Newtonsoft.Json and to and from XML through
 * XmlSerializer, as extension methods. In the JSON group, the variants with an out parameter do
 * the work, catch any exception and return its full text, while the quiet variants call them and
 * drop the message. The XML group is the other way round: the variants without an out parameter do
 * the work and let exceptions escape, and the out variants wrap them. On failure, strings come
 * back empty and objects come back as default or null.
 */
using System.Xml.Serialization;
using System.Xml;
using Newtonsoft.Json;

namespace System
{
    /// <summary>
    /// 物件擴充與由工具類
    /// </summary>
    internal static class ObjectExtension
    {
        #region Json

        /// <summary>
        /// 將物件實例轉換成 json 字串（隱藏錯誤型）
        /// </summary>
        /// <param name="data">物件實例</param>
        /// <returns>json 字串</returns>
        public static string ToJsonText(this object data)
        {
            // Starts as an empty string, so a caller gets "" rather than null when serialization
            // fails.
            string temp = "";

            try
            {
                string msg;
                // The out overload already catches serializer errors, so the message is discarded
                // here and a failure shows only as an empty result.
                temp = data.ToJsonText(out msg);
            }
            catch
            {
                //不處理錯誤訊息
            }

            return temp;
        }

        /// <summary>
        /// 將物件實例轉換成 json 字串（回傳錯誤型）
        /// </summary>
        /// <param name="data">物件實例</param>
        /// <param name="errorMsg">出現的錯誤訊息</param>
        /// <returns>json 字串</returns>
        public static string ToJsonText(this object data, out string errorMsg)
        {
            string temp = "";
            errorMsg = "";

            try
            {
                temp = JsonConvert.SerializeObject(data);
            }
            catch (Exception ex)
            {
                // ex.ToString() gives the exception type, message and stack trace, not just the
                // message.
                errorMsg = ex?.ToString();
            }

            return temp;
        }

        /// <summary>
        /// 轉換為物件實例的 json 字串（隱藏錯誤型）
        /// </summary>
        /// <typeparam name="T">轉換的目標物件實例型別</typeparam>
        /// <param name="json">json 字串</param>
        /// <returns>物件實例</returns>
        public static T ToJsonObject<T>(this string json)
        {
            string errorMsg = "";
            // Stays default(T) on failure, which is null for reference types and zero-like for
            // value types, so an int target returns 0 both for "0" and for bad input.
            T result = default(T);

            try
            {
                result = json.ToJsonObject<T>(out errorMsg);
            }
            catch (Exception ex)
            {
                errorMsg = ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// 轉換為物件實例的 json 字串（回傳錯誤型）
        /// </summary>
        /// <typeparam name="T">轉換的目標物件實例型別</typeparam>
        /// <param name="json">json 字串</param>
        /// <param name="errorMsg">出現的錯誤訊息</param>
        /// <returns>物件實例</returns>
        public static T ToJsonObject<T>(this string json, out string errorMsg)
        {
            errorMsg = "";
            T result = default(T);

            try
            {
                // Malformed JSON throws here and is turned into an error message. Text that parses
                // but lacks some members is not an error, and those members keep their defaults.
                result = JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                errorMsg = ex?.ToString();
            }

            return result;
        }

        /// <summary>
        /// 轉換為物件實例的 json 字串（隱藏錯誤型）
        /// </summary>
        /// <param name="json">json 字串</param>
        /// <param name="type">轉換的目標物件實例型別</param>
        /// <returns>物件實例</returns>
        public static object ToJsonObject(this string json, Type type)
        {
            object result = null;

            try
            {
                string errorMsg;
                // The target type is chosen at run time here instead of through a type parameter.
                // On failure the result stays null, even when the type is a value type.
                result = json.ToJsonObject(type, out errorMsg);
            }
            catch (Exception)
            {
                //不處理錯誤訊息
            }

            return result;
        }

        /// <summary>
        /// 轉換為物件實例的 json 字串（回傳錯誤型）
        /// </summary>
        /// <param name="json">json 字串</param>
        /// <param name="type">轉換的目標物件實例型別</param>
        /// <param name="errorMsg">出現的錯誤訊息</param>
        /// <returns>物件實例</returns>
        public static object ToJsonObject(this string json, Type type, out string errorMsg)
        {
            errorMsg = "";
            object result = null;

            try
            {
                result = JsonConvert.DeserializeObject(json, type);
            }
            catch (Exception ex)
            {
                errorMsg = ex?.ToString();
            }

            return result;
        }

        #endregion

        #region Xml

        /// <summary>
        /// 序列化後的 xml 字串(回傳錯誤型)
        /// </summary>
        /// <param name="data">物件資料實例</param>
        /// <param name="errorMsg">錯誤訊息</param>
        /// <returns>xml 字串</returns>
        public static string ToXmlString(this object data, out string errorMsg)
        {
            string result = "";
            errorMsg = "";

            try
            {
                // The throwing overload below does the work. Any failure in it, including a null
                // data reference, ends up as text in errorMsg and an empty result.
                result = data.ToXmlString();
            }
            catch (Exception ex)
            {
                errorMsg = ex?.ToString();
            }

            return result;
        }

        /// <summary>
        /// 反序列化物件(回傳錯誤型)
        /// </summary>
        /// <typeparam name="T">目標物件型別</typeparam>
        /// <param name="xml">XML 字串</param>
        /// <param name="errorMsg">錯誤訊息</param>
        /// <returns>物件實例，發生錯誤時回傳預設值</returns>
        public static T ToXmlObject<T>(this string xml, out string errorMsg)
        {
            errorMsg = "";
            T result = default(T);

            try
            {
                // Exceptions from the throwing overload below are caught here, and the result
                // stays default(T).
                result = xml.ToXmlObject<T>();
            }
            catch (Exception ex)
            {
                errorMsg = ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// 序列化後的 xml 字串
        /// </summary>
        /// <param name="data">物件資料實例</param>
        /// <returns>xml 字串</returns>
        public static string ToXmlString(this object data)
        {
            string result = "";

            // The serializer uses the runtime type rather than the static type, so a derived
            // instance is written with its own members and root element. This dereferences data,
            // so null throws.
            XmlSerializer xs = new XmlSerializer(data.GetType());
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);   //取消預設命名空間（排除 xmlns:xsi 和 xmlns:xsd）

            //***取消 xml 宣告
            XmlWriterSettings settings = new XmlWriterSettings();
            // Without the declaration, the output can be embedded directly in other XML or text.
            settings.OmitXmlDeclaration = true;

            using (var writer = new System.IO.StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(writer, settings))
                {
                    // Passing the empty namespace mapping here is what actually removes the xsi
                    // and xsd attributes. Calling Serialize without ns would bring them back.
                    xs.Serialize(xmlWriter, data, ns);
                    result = writer.ToString();
                }
            }

            return result;
        }

        /// <summary>
        /// 反序列化物件
        /// </summary>
        /// <typeparam name="T">目標物件型別</typeparam>
        /// <param name="xml">XML 字串</param>
        /// <returns>物件實例，發生錯誤時拋出例外</returns>
        public static T ToXmlObject<T>(this string xml)
        {
            T result = default(T);

            using (System.IO.StringReader reader = new System.IO.StringReader(xml))
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);

                // The serializer is built from T, so the XML root element must match what T
                // serializes to, or Deserialize throws.
                XmlSerializer xs = new XmlSerializer(typeof(T));
                // Errors here propagate to the caller. Use the overload with the out parameter to
                // get default(T) and a message instead.
                result = (T)xs.Deserialize(reader);
            }

            return result;
        }

        #endregion

    }
}
