/*
 * Turns one text line into a point: a number, Y, X and Z coordinates, and an optional H value.
 * NacitajRiadok returns false instead of throwing, so the caller decides whether to keep the
 * point.
 */
using System;
using System.Globalization;

namespace Imbo
{
    public class Bod
    {
        public bool H_valid = false;

        public long Cislo;
        public double Y;
        public double X;
        public double Z;
        public double H;
        public string message;

        public bool NacitajRiadok(string _riadok)
        {
            try
            {
                // Spaces become tabs and runs of tabs collapse, so fields may be split by any mix
                // of spaces and tabs. Commas become dots, so "5 12,5 7 1,25" parses as Cislo=5,
                // Y=12.5, X=7 and Z=1.25.
                string riadok = _riadok.Trim();
                while (riadok.IndexOf(" ") >= 0)
                {
                    riadok = riadok.Replace(" ", "\t");
                }
                while (riadok.IndexOf("\t\t") >= 0)
                {
                    riadok = riadok.Replace("\t\t", "\t");
                }
                while (riadok.IndexOf(",") >= 0)
                {
                    riadok = riadok.Replace(",", ".");
                }
                string[] pole_udajov = riadok.Split(new char[] { '\t' });

                // A null line, fewer than four fields or an unparsable value throws and returns
                // false.
                Cislo = Int64.Parse(pole_udajov[0]);
                Y = Double.Parse(pole_udajov[1], CultureInfo.InvariantCulture);
                X = Double.Parse(pole_udajov[2], CultureInfo.InvariantCulture);
                Z = Double.Parse(pole_udajov[3], CultureInfo.InvariantCulture);
                // A fifth field sets H and H_valid. Any fields after it are ignored.
                if (pole_udajov.Length > 4)
                {
                    H = Double.Parse(pole_udajov[4], CultureInfo.InvariantCulture);
                    H_valid = true;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
