/*
 * Turns a collection into a DataTable whose first column holds each element object itself.
 * Reflection adds one string column per public field or property of T, filled with that member's
 * ToString text. GetElement casts the stored object back for a given row index.
 */
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace BrariTro.GA.Forms {
    class AnyCollectionTable<T> : DataTable {

        /// <summary>
        /// Столбец содержащий строку, полученную при помощи ToString()
        /// </summary>
        public const string ValueColumn = "(element)";

        /// <summary>
        /// Создаёт таблицу
        /// </summary>
        /// <param name="elements">Коллекция</param>
        /// <param name="fields">Использовать поля (std)</param>
        public AnyCollectionTable(IEnumerable<T> elements, bool fields) {
            // When fields is true only public fields become columns; otherwise public properties
            // do.
            var type = typeof(T); MemberInfo[] members = fields ? (MemberInfo[])type.GetFields() : type.GetProperties();
            this.Columns.Add(ValueColumn, typeof(object));
            foreach (MemberInfo member in members) { this.Columns.Add(member.Name, typeof(string)); }
            foreach (T element in elements) {
                DataRow row = this.NewRow();
                foreach (MemberInfo member in members) {
                    row[ValueColumn] = element;
                    object value = fields ? (member as FieldInfo).GetValue(element) : (member as PropertyInfo).GetValue(element, null);
                    // A null member value leaves its cell as DBNull.
                    if (value != null)
                        row[member.Name] = value.ToString();
                }
                this.Rows.Add(row);
            }
        }

        public T GetElement(int row) { return (T)this.Rows[row][ValueColumn]; }
    }
}
