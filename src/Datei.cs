/*
 * Loads and saves correction and calibration tables kept in DM lists as BinaryFormatter data, and
 * exports the X correction table as tab-separated text. Reading goes through KorrBinder, which
 * throws a SerializationException for any type outside its allow-list. LoadLstZKorrBinData_
 * catches every load error and leaves an empty list. The calibration and X-correction loaders let
 * exceptions reach their caller. FactCust selects the slot of the per-slot tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;

namespace _817_WPF
{
	static class F
    {
        private sealed class KorrBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type.GetType returns null for a name it cannot resolve, which is rejected like a
                // disallowed type.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException("Type not allowed: " + typeName);
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays and generics are checked down to their element and argument types. For
                // example, List<ZKorrZeile> passes because List<> is allowed and ZKorrZeile is in
                // this assembly. A Dictionary<,> fails at its definition.
                if (type.IsArray) return IsAllowed(type.GetElementType());
                if (type.IsGenericType)
                {
                    Type def = type.GetGenericTypeDefinition();
                    if (def != typeof(List<>) && def != typeof(Nullable<>)) return false;
                    return type.GetGenericArguments().All(IsAllowed);
                }
                // Non-generic types pass only as value types, string, or types declared in the
                // same assembly as F.
                return type.IsValueType || type == typeof(string) || type.Assembly == typeof(F).Assembly;
            }
        }

        public static void LoadLstZKorrBinData_(byte FactCust, string FileName)
        {
            // Cleared first, so a missing file or a failed read leaves this slot empty.
            DM.LstZKorr[FactCust].Clear();
            if (File.Exists(FileName))
            {
                try
                {
                    using (Stream openFileStream = File.OpenRead(FileName))
                    {
                        BinaryFormatter deserializer = new BinaryFormatter();
                        deserializer.Binder = new KorrBinder();
                        // A file holding another allowed type fails the cast, and the catch keeps
                        // the empty list.
                        DM.LstZKorr[FactCust] = (List<ZKorrZeile>)deserializer.Deserialize(openFileStream);
                        openFileStream.Close();
                    }
                }
                catch
                {
                    return;
                }

            }
        }

        public static void LoadLstKalibBinData(string FileName)
        {
            // Cleared first; read errors propagate to the caller.
            DM.LstKalib.Clear();
            if (File.Exists(FileName))
            {
                using (Stream openFileStream = File.OpenRead(FileName))
                {
                    BinaryFormatter deserializer = new BinaryFormatter();
                    deserializer.Binder = new KorrBinder();
                    DM.LstKalib = (List<ZKorrZeile>)deserializer.Deserialize(openFileStream);
                    openFileStream.Close();
                }
            }
        }

        public static void LoadLstXKorrBinData(byte FactCust, string FileName)
        {
            // No clearing here: a missing file keeps the current list in that slot.
            if (File.Exists(FileName))
            {
                using (Stream openFileStream = File.OpenRead(FileName))
                {
                    BinaryFormatter deserializer = new BinaryFormatter();
                    deserializer.Binder = new KorrBinder();
                    DM.LstXKorrektur[FactCust] = (List<XKorrZeile>)deserializer.Deserialize(openFileStream);
                    openFileStream.Close();
                }
            }
        }

        public static void SaveLstZKorrBinData_(byte FactCust, string FileName)
        {
            // Writes the list in slot FactCust. The binder applies only when reading.
            Stream SaveFileStream = File.OpenWrite(FileName);
            BinaryFormatter serializer = new BinaryFormatter();
            serializer.Serialize(SaveFileStream, DM.LstZKorr[FactCust]);
            SaveFileStream.Close();
        }


        public static void SaveLstKalibBinData(string FileName)
        {
            Stream SaveFileStream = File.OpenWrite(FileName);
            BinaryFormatter serializer = new BinaryFormatter();
            serializer.Serialize(SaveFileStream, DM.LstKalib);
            SaveFileStream.Close();
        }

        public static void SaveLstXKorrBinData(byte FactCust, string FileName)
        {
            Stream SaveFileStream = File.OpenWrite(FileName);
            BinaryFormatter serializer = new BinaryFormatter();
            serializer.Serialize(SaveFileStream, DM.LstXKorrektur[FactCust]);
            SaveFileStream.Close();
        }

        /// <summary>
        /// Writes XKorrCust.txt for FactCust 1 and XKorrFact.txt for any other value, into
        /// D.CommonDataPath. StreamWriter replaces an existing file.
        /// </summary>
        public static void ExportXKorrTxtFile(byte FactCust)
        {
            char[] sep = new char[1] { ' ' };
            string sLine; string sFName;
            if (FactCust == 1)
            {
                sFName = "\\XKorrCust.txt";
            }
            else
            {
                sFName = "\\XKorrFact.txt";
            };
            StreamWriter writer = new StreamWriter(D.CommonDataPath + sFName);
            for (int Z = 0; Z < DM.LstXKorrektur[FactCust].Count; Z++)
            {
                // Format als CSV
                // TAB!!!!
                sLine = (DM.LstXKorrektur[FactCust][Z].MaschPosInUnitStr + "\t" + DM.LstXKorrektur[FactCust][Z].KorrValInUnitStr);
                // Each line is the row's machine position string, a tab, and its correction value
                // string.
                writer.WriteLine(sLine);
            }
            writer.Close();
        }
    }

}
