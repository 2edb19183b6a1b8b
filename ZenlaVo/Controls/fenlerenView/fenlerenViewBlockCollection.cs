/*
 * Keeps an ordered list of view blocks in an untyped ArrayList, alongside a height value and a
 * default font that callers set. Clear empties the list and zeroes the height but leaves the font
 * as it is.
 */
namespace ZenlaVo.Controls.fenlerenView
{
    using System;
    using System.Collections;
    using System.Drawing;

    public class fenlerenViewBlockCollection : ImgsViewBlockCollection
    {
        private ArrayList _elems = new ArrayList();
        /// <summary>
        /// Backs the Height property; the field and the property read and write the same value.
        /// </summary>
        public int _height = 0;
        public Font DefaultFont;

        public virtual int Add(fenlerenViewBlock block)
        {
            return this._elems.Add(block);
        }

        public virtual void Clear()
        {
            this._elems.Clear();
            this._height = 0;
        }

        /// <summary>
        /// A position equal to or past the current count is ignored, so Insert cannot append; Add
        /// does that.
        /// </summary>
        public void Insert(int pos, fenlerenViewBlock block)
        {
            if (pos < this._elems.Count)
            {
                this._elems.Insert(pos, block);
            }
        }

        public void RemoveRange(int pos, int count)
        {
            this._elems.RemoveRange(pos, count);
        }

        public virtual int Count
        {
            get
            {
                return this._elems.Count;
            }
        }

        public int Height
        {
            get
            {
                return this._height;
            }
            set
            {
                this._height = value;
            }
        }

        /// <summary>
        /// Reading an out-of-range key throws from ArrayList, while writing to one is silently
        /// ignored.
        /// </summary>
        public virtual fenlerenViewBlock this[int key]
        {
            get
            {
                // The cast holds because only Add, Insert and this setter put items in the private
                // list, and all of them take fenlerenViewBlock.
                return (fenlerenViewBlock) this._elems[key];
            }
            set
            {
                if (this._elems.Count > key)
                {
                    this._elems[key] = value;
                }
            }
        }
    }
}
