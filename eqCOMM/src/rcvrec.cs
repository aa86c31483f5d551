/*
 * Per-device record for one serial port: connection state, identification, four flags packed into
 * a bit field, and calibration coefficients, with conversions from raw ADC readings to angle and
 * torque. calcTorq picks a two-channel, linear, low-range or quadratic formula according to the
 * sign of the reading, then scales by 10^fixP. getADCfromTorque and getADCfromAngle run those
 * conversions backwards. getMinErr combines curveFittingAKI, calcLowK and calcTorq to fit new
 * coefficients from measured points.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;

namespace eqCOMM
{
    public class RCVREC
    {
        private uint f = 0;
        public string dispName;
        public bool nuGage
        {
            get { return bs(0); }
            set { bs(0, value); }
        }
        public bool angle
        {
            get { return bs(1); }
            set { bs(1, value); }
        }
        public bool changeHead
        {
            get { return bs(2); }
            set { bs(2, value); }
        }
        public bool STD
        {
            get { return bs(3); }
            set { bs(3, value); }
        }
        /// <summary>
        /// nuGage, angle, changeHead and STD occupy bits 0 to 3 of f, and each setter changes only
        /// its own bit.
        /// </summary>
        private bool bs(int bit)
        { return ((f & (1 << bit)) > 0); }
        private void bs(int bit, bool set)
        {
            f = (set == true) ? f | (uint)(1 << bit) : f & (uint)~(1 << bit);
        }
        public bool listening = false;
        public bool waitResponse = false;
        public string portName;
        public string verbuild;
        public SerialPort port;
        public int baud;
        public int id;
        public int pType;
        public int pModel;
        public int pMCU;
        public int pVER;
        public int vProtocol;
        public int connected;
        public int rotKey;

        public byte unitP;
        public byte CAP3;
        public byte fixP;
        public byte ADC;
        public byte calstatus;
        public int angleFix;
        public float maxTorq;
        public float minTorq;
        public float dispHi;
        public float dispLo;
        public uint calDate;
        public uint overTorqDate;
        public uint TCount;
        /// <summary>
        /// Column 0 holds coefficients for non-negative readings and column 1 for negative ones;
        /// the two-argument calcTorq reads rows 0 to 3, with lowK as a fifth row.
        /// </summary>
        public int[,] K = new int[8, 2];
        public int[] lowK = new int[2];
        public int[] KA = new int[4];
        public int[] ch = new int[3];
        public int counter = 0;
        public int headerLen = 0;
        public int StdHeaderLen = 0;
        public Guid tguid = Guid.Empty;
        public byte[] response;
        public byte[] bModel;
        public byte[] bSerial;
        public byte[] buf;
        public ushort ver = 0;
        public ushort build = 0;
        public DSTA state;
        public DateTime acctime;

        public float calcAngle(double adcAG)
        {
            // Computes adcAG / KA[0] / 10 in double arithmetic; for example, 5000 with KA[0] 50
            // gives 10.0.
            float data = (float)(adcAG / KA[0]);
            data /= 10;
            return data;
        }

        public float calcAngle(double adcAG, double tkdiff)
        {
            float data;
            // Subtracts 1024 * tkdiff / KA[1] before scaling; for example, adcAG 6000, tkdiff 500,
            // KA[1] 512 and KA[0] 50 give (6000 - 1000) / 50 / 10 = 10.0.
            double tmp = adcAG - 1024 * tkdiff / KA[1];
            data = (float)(tmp / KA[0]);
            data /= 10;
            return data;
        }

        public float calcAngle(double adcAG, double adcTK, int[] KK)
        {
            double tmp = adcAG - adcTK * 1024 / KK[1];
            tmp /= KK[0];
            tmp /= 10;
            return (float)tmp;
        }

        public float calcTorq(double adcA, double adcB)
        {
            // Builds the five-row layout the next overload expects: K rows 0 to 3, then lowK as
            // row 4.
            int[,] kn = new int[5, 2];

            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 2; j++)
                    kn[i, j] = K[i, j];

            kn[4, 0] = lowK[0];
            kn[4, 1] = lowK[1];
            return calcTorq(adcA, adcB, kn);
        }

        public float calcTorq(double adcA, double adcB, int[,] kv)
        {
            float torq;
            int negative = 0;
            double tmp;
            double adc1 = adcA;
            double adc2 = adcB;
            // A negative adcA is made positive and selects column 1, so each direction has its own
            // coefficients; the sign is restored at the end.
            if (adc1 < 0)
            {
                adc1 = Math.Abs(adc1);
                negative = 1;
            }

            if (nuGage)
            {
                if (adc2 < 0)
                    adc2 = Math.Abs(adc2);
                // adcB loses its sign and uses the column chosen by adcA.
                tmp = adc1 * 1024 / kv[0, negative] + adc2 * 1024 / kv[1, negative];
                torq = (float)tmp;
            }
            else
            {
                if (kv[1, negative] != 0)
                {
                    if (adc1 < kv[3, negative] && kv[4, negative] > 0)
                    {
                        tmp = adc1 * 1024 / kv[4, negative];
                    }
                    else
                    {
                        // (32x / k0)^2 equals 1024x^2 / k0^2 and is negated for a negative k0. For
                        // example, x 1024, k0 1024, k1 2048 and k2 256 give 1024 + 512 + 1 = 1537.
                        tmp = 32.0 * adc1 / kv[0, negative];
                        tmp *= tmp;
                        if (kv[0, negative] < 0)
                            tmp = -tmp;
                        tmp += adc1 * 1024 / kv[1, negative];
                        tmp += (kv[2, negative]) / 256.0;
                    }
                }
                else
                {
                    tmp = adc1 * 1024 / kv[0, negative];
                }

                torq = (float)tmp;
            }

            // A negative magnitude clamps to 0 before the sign is restored; after that, 1537 with
            // fixP 1 yields 153.7.
            if (torq < 0)
                torq = 0;
            if (negative == 1)
                torq = -torq;

            torq = (float)(torq / Math.Pow(10, fixP));
            return torq;
        }

        public float calcTorq(double adcA, double adcB, int[] KK)
        {
            double tmp = 0;
            float torq;
            // Uses one flat coefficient set for both directions and has no low-range line; its
            // offset is KK[2] / 1024, not the / 256 used by the two-dimensional overload.
            int negative = (adcA < 0) ? 1 : 0;

            adcA = Math.Abs(adcA);
            if (nuGage)
            {
                adcB = Math.Abs(adcB);
                tmp = adcA * 1024 / KK[0] + adcB * 1024 / KK[1];
                torq = (float)tmp;
            }
            else
            {
                if (KK[1] != 0)
                {
                    tmp = (double)KK[0] * KK[0];
                    tmp = 1024.0 * adcA * adcA / tmp;
                    if (KK[0] < 0)
                        tmp = -tmp;
                    tmp += adcA * 1024 / KK[1];
                    tmp += KK[2] / 1024.0;
                }
                else
                {
                    tmp = adcA * 1024 / KK[0];
                }

                torq = (float)tmp;
            }

            if (torq < 0)
                torq = 0;
            if (negative == 1)
                torq = -torq;

            torq = (float)(torq / Math.Pow(10, fixP));
            return torq;
        }

        public int getADCfromTorque(double target)
        {
            int inc;
            // Binary search that assumes torque rises with ADC. Starting from ±0x800000, the step
            // halves from 0x400000 down to 1, covering 1 to 0xFFFFFF or their negatives. It
            // returns early on an exact match, otherwise the last probe.
            int val = inc = 0x800000;
            if (target < 0)
                val = -0x800000;
            do
            {
                inc /= 2;
                double currTorq = calcTorq(val, 0);
                if (currTorq > target)
                    val -= inc;
                else if (currTorq < target)
                    val += inc;
                else
                    return val;
            } while (inc != 0);
            return val;
        }

        public int getADCfromAngle(double angle, double torqADC)
        {
            // Inverse of calcAngle(adcAG, tkdiff): angle 10, KA[0] 50, torqADC 500 and KA[1] 512
            // give 5000 + 1000 = 6000.
            double adc = 10 * angle * KA[0];
            adc += (1024 * torqADC / KA[1]);
            return (int)Math.Round(adc);
        }

        public double[] curveFittingAKI(double[] yVal, double[] xVal)
        {
            double[] terms = new double[9];
            double[] fitting = new double[3];
            // Solves y = a x^2 + b x + c through the first three points and returns {a, b, c}; a
            // zero denominator yields 0 for that coefficient. For example, (0,0), (1,1), (2,4)
            // give a = -2 / -2 = 1, then b = 0 and c = 0.
            terms[0] = yVal[1] - yVal[0];
            terms[1] = xVal[2] - xVal[0];
            terms[2] = yVal[2] - yVal[0];
            terms[3] = xVal[1] - xVal[0];
            terms[4] = xVal[2] - xVal[0];
            terms[5] = xVal[1] * xVal[1] - xVal[0] * xVal[0];
            terms[6] = xVal[1] - xVal[0];
            terms[7] = xVal[2] * xVal[2] - xVal[0] * xVal[0];
            terms[8] = terms[4] * terms[5] - terms[6] * terms[7];
            if (terms[8] == 0)
            {
                fitting[0] = 0;
            }
            else
            {
                fitting[0] = (terms[0] * terms[1] - terms[2] * terms[3]) / terms[8];
            }

            terms[0] = yVal[2] - yVal[0];
            terms[1] = fitting[0] * (xVal[2] * xVal[2] - xVal[0] * xVal[0]);
            terms[2] = xVal[2] - xVal[0];
            if (terms[2] == 0)
            {
                fitting[1] = 0;
            }
            else
            {
                fitting[1] = (terms[0] - terms[1]) / terms[2];
            }
            terms[0] = yVal[0];
            terms[1] = fitting[0] * xVal[0] * xVal[0];
            terms[2] = fitting[1] * xVal[0];
            fitting[2] = terms[0] - terms[1] - terms[2];
            return fitting;
        }

        public int calcLowK(int[,] KT, int dir)
        {
            long n, n01, n02, n1;
            int lowK = 0;
            // Length counts all elements, so an array with fewer than four rows returns 0.
            if (KT.Length < 8)
                return lowK;

            if (KT[1, dir] > 0)
            {
                if (KT[3, dir] > 0)
                {
                    n1 = KT[3, dir];
                    n = n1;
                    // In integer math, n02 ends as 256 times the curve's torque T at breakpoint
                    // n1, so lowK = 2^18 n1 / n02 = 1024 n1 / T. For example, K0 1024, K1 2048, K2
                    // 256 and n1 1024 give n02 = 393472 and lowK = 682. KT[0, dir] must be
                    // nonzero.
                    n <<= 18;
                    n01 = n / KT[0, dir];
                    n01 *= n1;
                    n01 /= KT[0, dir];
                    if (KT[0, dir] < 0)
                        n01 = -n01;
                    n02 = n / KT[1, dir];
                    n02 += n01;
                    n02 += KT[2, dir];
                    n02 = n / n02;
                    lowK = (int)n02;
                }
            }
            return lowK;
        }

        public int[] getMinErr(double[] vecY, double[] vecX, int count, int fp, out double[] EE)
        {
            Dictionary<int, double> Ks = new Dictionary<int, double>();
            int i, j, k, kn;
            double LowestErr = 99999;
            int fVal, adc;
            int IDX = 0;
            fVal = (int)Math.Pow(10, fp);
            for (i = 0; i < count; i++)
            {
                Console.WriteLine("{0} T:{1}  ADC:{2}", i, vecY[i], vecX[i]);
                // A single negative torque switches the whole fit to column 1.
                if (vecY[i] < 0)
                    IDX = 1;
            }

            int IGNORE = 0;
            bool ChkIgnore = true;
            if (ChkIgnore)
                IGNORE = (int)(K[3, IDX] * 0.75);

            for (i = 0; i < count; i++)
            {
                if (Math.Abs(vecX[i]) < IGNORE)
                    continue;
                for (j = i + 1; j < count; j++)
                {
                    if (Math.Abs(vecX[j]) < IGNORE)
                        continue;
                    for (k = j + 1; k < count; k++)
                    {
                        if (Math.Abs(vecX[k]) < IGNORE)
                            continue;
                        // Uses four bits per index, so keys decode correctly only for indices 0 to
                        // 15.
                        kn = (i << 8) + (j << 4) + k;
                        if (!Ks.ContainsKey(kn))
                        {
                            Ks.Add(kn, 99.9);
                            Console.WriteLine("Add Set {0}, {1}, {2}, {3:X3}", i, j, k, kn);
                        }
                    }
                }
            }

            List<int> keys = new List<int>(Ks.Keys);
            int[] KNs = new int[4];
            EE = new double[count];
            foreach (var ki in keys)
            {
                i = (ki >> 8) & 0xF;
                j = (ki >> 4) & 0xF;
                k = (ki >> 0) & 0xF;
                double[] eqX = { Math.Abs(vecX[i]), Math.Abs(vecX[j]), Math.Abs(vecX[k]) };
                double[] eqY = { Math.Abs(vecY[i]), Math.Abs(vecY[j]), Math.Abs(vecY[k]) };
                double[] wArray = curveFittingAKI(eqY, eqX);
                bool ng = wArray[0] > 0 ? false : true;
                wArray[0] = Math.Abs(wArray[0]);
                // Inverts calcTorq's curve: k0 = ±round(sqrt(1024 / |a|)) carrying a's sign, k1 =
                // round(1024 / b) and k2 = round(256c).
                wArray[0] = Math.Round(Math.Sqrt(1024.0 / wArray[0]));
                if (ng)
                    wArray[0] = -wArray[0];
                wArray[1] = Math.Round(1024.0 / wArray[1]);
                wArray[2] = Math.Round(256.0 * wArray[2]);

                Console.WriteLine("======================================================");
                int tADC;
                int[,] W = new int[5, 2];
                for (i = 0; i < 3; i++)
                    W[i, IDX] = (int)wArray[i];
                // Keeps the old breakpoint and derives a matching low-range slope for the new
                // curve.
                W[3, IDX] = K[3, IDX];
                W[4, IDX] = calcLowK(W, IDX);
                double tmpF, tmpT;
                double worstErr = 0;
                double[] RES = new double[count];
                for (int dex = 0; dex < count; dex++)
                {
                    // The reference is vecY / 10^fp while calcTorq divides by 10^fixP, so the two
                    // scales agree only when fp equals fixP. Zero references are skipped to avoid
                    // dividing by zero.
                    tmpF = Math.Round(vecY[dex] / fVal, fp);
                    if (tmpF == 0)
                        continue;
                    tADC = Convert.ToInt32(vecX[dex]);
                    if (Math.Abs(tADC) < IGNORE)
                        Console.WriteLine("Point {0} under {1}", tADC, IGNORE);
                    tmpT = calcTorq(tADC, 0, W);
                    // Signed percent error; only points at or above IGNORE can set worstErr.
                    double thisErr = 100 * (tmpT - tmpF) / tmpF;
                    RES[dex] = thisErr;
                    thisErr = Math.Abs(thisErr);
                    if (Math.Abs(tADC) >= IGNORE)
                    {
                        if (Math.Abs(thisErr) > worstErr)
                            worstErr = Math.Abs(thisErr);
                    }
                    Console.WriteLine("STD:{0}\tEST:{1:0.0000}\tERR:{2:0.000000}\tADC:{3}", (float)tmpF, (float)tmpT, thisErr, tADC);
                }
                Console.WriteLine("P{0:X3}\tK0={1}, \tERR:{2:0.000000}", ki, wArray[0], worstErr);
                Console.WriteLine("\t\tK1={0}", wArray[1]);
                Console.WriteLine("\t\tK2={0}", wArray[2]);
                Ks[ki] = worstErr;
                // Keeps the triple with the smallest worst error: KNs gets k0, k1, k2 and the key,
                // and EE gets the signed errors. With no triples, both stay all zeros.
                if (worstErr < LowestErr)
                {
                    LowestErr = worstErr;
                    KNs[0] = W[0, IDX];
                    KNs[1] = W[1, IDX];
                    KNs[2] = W[2, IDX];
                    KNs[3] = ki;
                    Array.Copy(RES, 0, EE, 0, count);
                }
            }

            Console.WriteLine("P{0:X3}\t=====================================", KNs[3]);
            Console.WriteLine("Final ERR:{0:0.000000}", (float)LowestErr);

            return KNs;
        }
    }
}
