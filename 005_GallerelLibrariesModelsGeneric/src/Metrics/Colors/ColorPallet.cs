/*
 * Maps two color enums to "R,G,B" strings and renders them as CSS rgba() text with a clamped
 * alpha. A palette is fixed either to one DefaultColor or to one GallerelColor, tracked by
 * _useGallerelColors. MoveNext and GetNext step a small aggregate/iterator pair through either a
 * built-in six-color list or one given to SetColors, restart at the first color after the last,
 * and switch the palette to Gallerel mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Gallerel.Libraries.Models.Generic.Metrics.Colors
{
    /// <summary>
    /// https://htmlcolorcodes.com/
    /// </summary>


    public class ColorPallet
    {
        private readonly DefaultColor _defaultColor;
        private GallerelColor _gallerelColor;
        /// <summary>
        /// Selects which of the two enum fields GetRGBA and IsLightColor read; MoveNext sets it to
        /// true.
        /// </summary>
        private bool _useGallerelColors;

        #region Iterator

        /// <summary>
        /// Null means no cycle is in progress, and MoveNext then starts a new one at the first
        /// color.
        /// </summary>
        private Iterator _iterator = null;
        private ConcreteAggregate _aggregate = null;

        /// <summary>
        /// Custom cycle order; null selects the built-in six-color order.
        /// </summary>
        private List<GallerelColor> _gallerelColors = null;

        #endregion

        /// <summary>
        /// _gallerelColor stays at its enum default until MoveNext assigns one.
        /// </summary>
        public ColorPallet(DefaultColor defaultColor)
        {
            _defaultColor = defaultColor;
            _useGallerelColors = false;
        }

        public ColorPallet(GallerelColor gallerelColor)
        {
            _gallerelColor = gallerelColor;
            _useGallerelColors = true;
        }

        public string GetColor(DefaultColor color)
        {
            // Any enum value not matched below falls through to black.
            var colorStr = "0,0,0";

            if (color == DefaultColor.IM_Blue)
                colorStr = "0,130,202";

            else if (color == DefaultColor.IM_Yellow)
                colorStr = "230,198,1";

            else if (color == DefaultColor.IM_Red)
                colorStr = "220,0,0";

            else if (color == DefaultColor.IM_LightGray)
                colorStr = "190,190,190";

            else if (color == DefaultColor.IM_Gray)
                colorStr = "127,127,127";

            else if (color == DefaultColor.IM_Green)
                colorStr = "81,163,127";

            else if (color == DefaultColor.Red)
                colorStr = "255,99,132";

            else if (color == DefaultColor.Blue)
                colorStr = "54,162,235";

            else if (color == DefaultColor.Yellow)
                colorStr = "255,206,86";

            else if (color == DefaultColor.Green)
                colorStr = "75,192,192";

            else if (color == DefaultColor.Purple)
                colorStr = "153,102,255";

            else if (color == DefaultColor.Orange)
                colorStr = "255,159,64";

            else if (color == DefaultColor.Gray)
                colorStr = "201,203,207";

            else if (color == DefaultColor.Olive)
                colorStr = "128,128,0";

            else if (color == DefaultColor.TealBlue)
                colorStr = "54,117,136";

            return colorStr;
        }

        internal bool IsLightColor()
        {
            // Only the Secondary and Light Gallerel colors, and IM_LightGray in default mode,
            // count as light; every other color returns false.
            if (_useGallerelColors)
            {
                return _gallerelColor == GallerelColor.Gallerel_Secondary || _gallerelColor == GallerelColor.Gallerel_Light;
            }

            return _defaultColor == DefaultColor.IM_LightGray;
        }

        public string GetColor(GallerelColor color)
        {
            // Any enum value not matched below falls through to black.
            var colorStr = "0,0,0";

            #region Colors

            if (color == GallerelColor.Gallerel_Primary)
                colorStr = "80,78,77";
            else if (color == GallerelColor.Gallerel_Secondary)
                colorStr = "218,217,211";

            else if (color == GallerelColor.Gallerel_F_Red)
                colorStr = "240,131,114";

            else if (color == GallerelColor.Gallerel_F_Green)
                colorStr = "181,217,215";

            else if (color == GallerelColor.Gallerel_F_Orange)
                colorStr = "254,224,188";

            else if (color == GallerelColor.Gallerel_F_Blue)
                colorStr = "190,200,223";

            else if (color == GallerelColor.Gallerel_Dark)
                colorStr = "55,53,52";

            else if (color == GallerelColor.Gallerel_Light)
                colorStr = "237,236,233";

            else if (color == GallerelColor.Gallerel_Danger)
                colorStr = "225,80,70";

            else if (color == GallerelColor.Gallerel_Success)
                colorStr = "104,161,155";

            else if (color == GallerelColor.Gallerel_Warning)
                colorStr = "243,150,85";

            else if (color == GallerelColor.Gallerel_Info)
                colorStr = "117,136,172";

            else if (color == GallerelColor.Blue)
                colorStr = "0,123,255";

            else if (color == GallerelColor.Indigo)
                colorStr = "102,16,242";

            else if (color == GallerelColor.Purple)
                colorStr = "111,66,193";

            else if (color == GallerelColor.Pink)
                colorStr = "232,62,140";

            else if (color == GallerelColor.Red)
                colorStr = "225,80,70";

            else if (color == GallerelColor.Orange)
                colorStr = "253,126,20";

            else if (color == GallerelColor.Yellow)
                colorStr = "255,193,7";

            else if (color == GallerelColor.Green)
                colorStr = "40,167,69";

            else if (color == GallerelColor.Teal)
                colorStr = "32,201,151";

            else if (color == GallerelColor.Cyan)
                colorStr = "23,162,184";

            else if (color == GallerelColor.White)
                colorStr = "255,255,255";

            else if (color == GallerelColor.Gray)
                colorStr = "108,117,125";

            else if (color == GallerelColor.GrayDark)
                colorStr = "52,58,64";

            else if (color == GallerelColor.Black)
                colorStr = "0,0,0";

            #endregion

            return colorStr;
        }

        /// <summary>
        /// Gets the RGBA color value for a specific alpha.
        /// </summary>
        /// <param name="alfa">Between 0.0 and 1.0</param>
        /// <returns></returns>
        public string GetRGBA(float alfa = 1.0f)
        {
            if (_useGallerelColors)
            {
                // In Gallerel mode the stored Gallerel color is used, and the private overload
                // does the clamping.
                return GetRGBA(_gallerelColor, alfa);
            }

            // Clamps alpha to 0–1 and formats it with at most two decimals, replacing any comma
            // with a dot so that cultures with decimal commas still produce valid CSS. For
            // IM_Blue, 0.456 gives rgba(0,130,202,0.46) and 1 gives rgba(0,130,202,1).
            if (alfa > 1.0f)
                alfa = 1.0f;
            else if (alfa < 0.0f)
                alfa = 0.0f;

            var formated = $"{alfa:0.##}".Replace(",", ".");

            return $"rgba({GetColor(_defaultColor)},{formated})";
        }

        private string GetRGBA(GallerelColor gallerelColor, float alfa)
        {
            if (alfa > 1.0f)
                alfa = 1.0f;
            else if (alfa < 0.0f)
                alfa = 0.0f;

            var formated = $"{alfa:0.##}".Replace(",", ".");

            return $"rgba({GetColor(gallerelColor)},{formated})";
        }

        /// <summary>
        /// Gets the next in pallet RGB color value for a specific alpha.
        /// </summary>
        /// <param name="alfa">Between 0.0 and 1.0</param>
        /// <returns></returns>
        public string GetNext(float alfa = 1.0f)
        {

            // Always advances before formatting, and always returns a Gallerel color, even for a
            // palette built with a DefaultColor.
            MoveNext();

            return GetRGBA(_gallerelColor, alfa);
        }

        public void MoveNext()
        {
            // The aggregate is built lazily, and rebuilt after SetColors or ClearColors set it to
            // null.
            if (_aggregate == null)
            {
                _aggregate = CreateAggregate();
            }

            GallerelColor color;

            // Trace with the six built-in colors: calls 1 to 6 yield indexes 0 to 5. After index 5
            // IsDone is true and the iterator is dropped, so call 7 starts again at index 0. A
            // one-color list is done right after First, so it returns that color every time.
            if (_iterator == null)
            {
                // An empty custom list has no index 0, so First throws ArgumentOutOfRangeException
                // from the ArrayList.
                _iterator = _aggregate.CreateIterator();
                color = (GallerelColor)_iterator.First();

                if (_iterator.IsDone())
                {
                    _iterator = null;
                }
            }
            else
            {
                color = (GallerelColor)_iterator.Next();

                if (_iterator.IsDone())
                {
                    _iterator = null;
                }
            }

            _gallerelColor = color;

            _useGallerelColors = true;
        }

        public void SetColors(List<GallerelColor> gallerelColors)
        {
            // Only the aggregate is cleared, so an iterator already in progress keeps walking the
            // old list until its cycle ends. The new list is read when the aggregate is next
            // built, so changes made to it before then are picked up.
            _gallerelColors = gallerelColors;
            _aggregate = null;
        }

        public void ClearColors()
        {
            _gallerelColors = null;
            // As with SetColors, the built-in order takes effect from the next restart of the
            // cycle.
            _aggregate = null;
        }

        private ConcreteAggregate CreateAggregate()
        {
            ConcreteAggregate a = new ConcreteAggregate();

            if (_gallerelColors == null)
            {
                a[0] = GallerelColor.Gallerel_F_Green;
                a[1] = GallerelColor.Gallerel_Primary;
                a[2] = GallerelColor.Gallerel_F_Orange;
                a[3] = GallerelColor.Gallerel_F_Blue;
                a[4] = GallerelColor.Gallerel_F_Red;
                a[5] = GallerelColor.Gallerel_Secondary;
            }
            else
            {
                // Filling indexes 0 to n−1 in order works with the inserting indexer, which then
                // behaves like Add.
                for (int i = 0; i < _gallerelColors.Count; i++)
                {
                    a[i] = _gallerelColors[i];
                }
            }

            return a;
        }
    }

    #region Private implementation

    internal abstract class Aggregate
    {
        public abstract Iterator CreateIterator();
    }

    internal class ConcreteAggregate : Aggregate
    {
        public override Iterator CreateIterator()
        {
            return new ConcreteIterator(this);
        }

        public int Count
        {
            get { return _items.Count; }
        }

        // Indexer
        public object this[int index]
        {
            get { return _items[index]; }
            // The setter inserts rather than replaces: assigning index 1 of [A,B] yields [A,X,B],
            // and Count grows by one.
            set { _items.Insert(index, value); }
        }

        readonly ArrayList _items = new ArrayList();
    }

    internal abstract class Iterator
    {

        public abstract object First();
        public abstract object Next();
        public abstract bool IsDone();
        public abstract object CurrentItem();
    }

    internal class ConcreteIterator : Iterator
    {
        private readonly ConcreteAggregate _aggregate;
        /// <summary>
        /// Position of the last item returned. First does not change it, so it is still 0 after
        /// First.
        /// </summary>
        private int _current = 0;

        public ConcreteIterator(ConcreteAggregate aggregate)
        {
            _aggregate = aggregate;
        }

        public override object First()
        {
            return _aggregate[0];
        }

        public override object Next()
        {
            object next = null;

            // Next never moves past the last item; at the end it returns null and leaves _current
            // unchanged.
            if (_current < _aggregate.Count - 1)
            {
                next = _aggregate[++_current];
            }

            return next;
        }

        public override bool IsDone()
        {
            // Done once the last item has been reached, which is already true right after First
            // for an aggregate with one item or none.
            return _current >= _aggregate.Count - 1;
        }

        public override object CurrentItem()
        {
            return _aggregate[_current];
        }
    }

    #endregion
}
