/*
 * Runs the board's GPIO port through FSCBMCAPI. Init connects, makes GPIO 0 an input and GPIO 1 to
 * 7 outputs, writes the starting output levels and starts a 20 ms DispatcherTimer. Once 5000 ms
 * have passed since StartTimerRead, each tick reads the port and reports changes of GPIO 0 as
 * WM_BMC_GPIO_0 through D.PostMessage. When GPIO 0 stays false for more than 3000 ms, a tick sends
 * PowerOff through FT260 and calls D.WindowsShutDown, unless D.NoShutDown is set. Beep pulses GPIO
 * 3, or the console beeper when there is no BMC connection.
 */
using System;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

using System.Threading.Tasks;

using IniFileLib;
using System.Windows.Threading;

namespace _817_WPF
{
    public class BMC
    {
        /// <summary>
        /// Connected needs both ConnectBMCApi and a CheckConnect result of 1; each failure shows an
        /// error box. Pin setup and the read timer only happen when GetGPIODirection returns
        /// GPIO_SUCCESS, yet Init still returns Connected.
        /// </summary>
        public static bool Init()
        {
            Connected = FSCBMCAPI.ConnectBMCApi();
            FSCBMCAPI.CheckConnect(ref bCanConnect);
            Connected = Connected && (bCanConnect == 1);
            if (Connected)
            {
                FSCBMCAPI.GPIO_Direction[] pucDirection = new FSCBMCAPI.GPIO_Direction[1];
                ucRetVal = FSCBMCAPI.GetGPIODirection(pucDirection);
                if (ucRetVal == FSCBMCAPI.GPIO_RetVal.GPIO_FAILED) WPFMessageBox.MessageBox.Show(Translate.ButtonContents, "ERROR BMC: GPIO FAILED", WPFMessageBox.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.MessageBoxResult.OK, System.Windows.MessageBoxOptions.None);
                else
                    if (ucRetVal == FSCBMCAPI.GPIO_RetVal.GPIO_INVALID_BMC) WPFMessageBox.MessageBox.Show(Translate.ButtonContents, "ERROR BMC: GPIO INVALID BMC", WPFMessageBox.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.MessageBoxResult.OK, System.Windows.MessageBoxOptions.None);

                if (ucRetVal == FSCBMCAPI.GPIO_RetVal.GPIO_SUCCESS)
                {
                    // Set GPIO 0 as Input port
                    ucRetVal = FSCBMCAPI.SetGPIOBitDirection(FSCBMCAPI.GPIO_Bit.GPIO_0, FSCBMCAPI.GPIO_Direction.GPIO_BIT_INPUT);
                    // Set GPIO 1~7 as Output port
                    for (FSCBMCAPI.GPIO_Bit ucGPIOBit = FSCBMCAPI.GPIO_Bit.GPIO_1; ucGPIOBit <= FSCBMCAPI.GPIO_Bit.GPIO_7; ucGPIOBit++)
                        ucRetVal = FSCBMCAPI.SetGPIOBitDirection(ucGPIOBit,	FSCBMCAPI.GPIO_Direction.GPIO_BIT_OUTPUT);

                    // Get GPIO 0~7 Bits' direction setting
                    for (FSCBMCAPI.GPIO_Bit ucGPIOBit = FSCBMCAPI.GPIO_Bit.GPIO_0; ucGPIOBit <= FSCBMCAPI.GPIO_Bit.GPIO_7; ucGPIOBit++)
                    {
                        ucRetVal = FSCBMCAPI.GetGPIOBitDirection(ucGPIOBit, pucDirection);
                    }

                    // Set output pin's value
                    SetGPIOBit(FSCBMCAPI.GPIO_Bit.GPIO_1, State_GPIO1_Enab);
                    // Outputs 1 to 5 take their State field values, which are all true at load, so
                    // they start set.
                    SetGPIOBit(FSCBMCAPI.GPIO_Bit.GPIO_2, State_GPIO2_Pillar_OnOff);
                    SetGPIOBit(FSCBMCAPI.GPIO_Bit.GPIO_3, State_GPIO3_Beeper);
                    SetGPIOBit(FSCBMCAPI.GPIO_Bit.GPIO_4, State_GPIO4_Kill_OnOff);
                    SetGPIOBit(FSCBMCAPI.GPIO_Bit.GPIO_5, State_GPIO5_ResetUSB);

                    TimerRead = new DispatcherTimer();
                    TimerRead.Tick += new System.EventHandler(TimerRead_Tick);
                    // Ticks every 20 ms on the UI dispatcher; this timer replaces the one created
                    // by the field initializer.
                    TimerRead.Interval = new TimeSpan(0, 0, 0, 0, 20);
                    StartTimerRead();

                }

            }
            else
                WPFMessageBox.MessageBox.Show(Translate.ButtonContents, "ERROR BMC: NOT CONNECTED", WPFMessageBox.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.OK, System.Windows.MessageBoxOptions.None);
                    
            return Connected;
        }
        public static void StartTimerRead()
        {
            // Restarting the timer also restarts the 5000 ms wait before the first port read.
            TimerReadStartTick = Environment.TickCount;
            TimerRead.Start();
        }

        public static void StopTimerRead()
        {
            TimerRead.Stop();
        }

        static void TimerRead_Tick(object sender, EventArgs e)
        {
            byte[] pucValue = new byte[1];

            // The uint cast keeps the 5000 ms check right across an Environment.TickCount wrap.
            if ((uint)(Environment.TickCount - TimerReadStartTick) > 5000)
            {
                ucRetVal = FSCBMCAPI.ReadGPIOPort(pucValue);
                if (ucRetVal == FSCBMCAPI.GPIO_RetVal.GPIO_SUCCESS)
                {
                    // Bit 0x01 of the port is GPIO 0; e.g. a read of 0x10 gives GPIO 0 false and
                    // GPIO 4 true.
                    bool GPIO0_OnOff = (pucValue[0] & Bit_GPIO0_Int_OnOff) > 0;
                    if (GPIO0_OnOff != State_GPIO0_Int_OnOff)
                    {
                        // Event send to MainWindow
                        D.PostMessage(App.AppWindowHandle, WM_BMC_GPIO_0, Convert.ToInt32(GPIO0_OnOff), 0);
                        State_GPIO0_Int_OnOff = GPIO0_OnOff;
                        //To avoid overacting of the fastboot button
                        if (State_GPIO0_Int_OnOff == false)
                        {
                            // A change to false starts the 3000 ms hold count; a change back to
                            // true cancels it.
                            OnOffStartTick = Environment.TickCount;
                            OnOffPushed = true;
                        }
                        else
                        {
                            OnOffPushed = false;
                        }
                    }

                    // GPIO 4 is read back into its State field on every successful read, replacing
                    // what SetGPIOBit stored.
                    State_GPIO4_Kill_OnOff = (pucValue[0] & Bit_GPIO4_Kill_OnOff) > 0;

                    //To avoid overacting of the fastboot button
                    if (OnOffPushed && Environment.TickCount - OnOffStartTick > 3000)
                    {
                        // Cleared first, so the shutdown runs only once per press; with
                        // D.NoShutDown set, nothing further happens.
                        OnOffPushed = false;
                        if (!D.NoShutDown)
                        {
                            FT260.AddNextParamUartCmdAndWait((uint)FT260.tUartCmds.PowerOff, 0);
                            D.WindowsShutDown();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless D.Signalton is true. BeepAsync is not awaited, so Beep returns at
        /// its first await, which in the console branch comes only after the first beep.
        /// </summary>
        public static void Beep(int Times, int DurationOn_ms, int DurationOff_ms)
        {
            if (D.Signalton)
                BeepAsync(Times, DurationOn_ms, DurationOff_ms);
        }

        /// <summary>
        /// With the BMC, each beep drives GPIO 3 low for DurationOn_ms and then high again, with
        /// DurationOff_ms only between beeps; e.g. 3 beeps of 100 on and 50 off take 400 ms.
        /// Without it, Console.Beep sounds 800 Hz and blocks for DurationOn_ms. The pause between
        /// those beeps is DurationOff_ms minus 200, and none at 200 or less, so 500 waits 300 ms.
        /// </summary>
        public static async void BeepAsync(int Times, int DurationOn_ms, int DurationOff_ms)
        {
            if (Connected == true)
            { 
                for (int i = 0; i < Times; i++)
                {
                    SetGPIOBit(FSCBMCAPI.GPIO_Bit.GPIO_3, false);
                    await Task.Delay(DurationOn_ms);
                    SetGPIOBit(FSCBMCAPI.GPIO_Bit.GPIO_3, true);

                    if (i < Times - 1) await Task.Delay(DurationOff_ms);
                }
            }
            else
            {
                for (int i = 0; i < Times; i++)
                {
                    System.Console.Beep(800, DurationOn_ms);
                    if (i < Times - 1)
                    {
                        if (DurationOff_ms > 200)
                        {
                            await Task.Delay(DurationOff_ms - 200);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets or clears the pin, then records the value for GPIO 2 to 5 only; other bits leave
        /// the State fields unchanged.
        /// </summary>
        public static void SetGPIOBit(FSCBMCAPI.GPIO_Bit Bit, bool Value)
        {
            if (Value)
                FSCBMCAPI.SetGPIOBit(Bit);
            else
                FSCBMCAPI.ClearGPIOBit(Bit);

            switch (Bit)
            {
                case FSCBMCAPI.GPIO_Bit.GPIO_2: State_GPIO2_Pillar_OnOff = Value; break;
                case FSCBMCAPI.GPIO_Bit.GPIO_3: State_GPIO3_Beeper = Value; break;
                case FSCBMCAPI.GPIO_Bit.GPIO_4: State_GPIO4_Kill_OnOff = Value; break;
                case FSCBMCAPI.GPIO_Bit.GPIO_5: State_GPIO5_ResetUSB = Value; break;
            }
        }

        /// <summary>
        /// Message number handed to D.PostMessage, with the new GPIO 0 level as 0 or 1.
        /// </summary>
        public const int WM_BMC_GPIO_0 = 37768;

        private static bool Connected = false;
        private static Int32 bCanConnect = 0;
        private static FSCBMCAPI.GPIO_RetVal ucRetVal;
        private static int TimerCall = 0;
        private static System.Windows.Threading.DispatcherTimer TimerRead = new System.Windows.Threading.DispatcherTimer();

        public const FSCBMCAPI.GPIO_Bit GPIO0_Int_OnOff = FSCBMCAPI.GPIO_Bit.GPIO_0;
        public const FSCBMCAPI.GPIO_Bit GPIO1_Enab = FSCBMCAPI.GPIO_Bit.GPIO_1;
        public const FSCBMCAPI.GPIO_Bit GPIO2_Pillar_OnOff = FSCBMCAPI.GPIO_Bit.GPIO_2;
        public const FSCBMCAPI.GPIO_Bit GPIO3_Beeper = FSCBMCAPI.GPIO_Bit.GPIO_3;
        public const FSCBMCAPI.GPIO_Bit GPIO4_Kill_OnOff = FSCBMCAPI.GPIO_Bit.GPIO_4;
        public const FSCBMCAPI.GPIO_Bit GPIO5_ResetUSB = FSCBMCAPI.GPIO_Bit.GPIO_5;

        /// <summary>
        /// Masks for the byte returned by ReadGPIOPort, with bit n standing for GPIO n.
        /// </summary>
        public static byte Bit_GPIO0_Int_OnOff = 0x01;
        public static byte Bit_GPIO1_Enab = 0x02;
        public static byte Bit_GPIO2_Pillar_OnOff = 0x04;
        public static byte Bit_GPIO3_Beeper = 0x08;
        public static byte Bit_GPIO4_Kill_OnOff = 0x10;
        public static byte Bit_GPIO5_ResetUSB = 0x20;
        public static byte Bit_GPIO7_ResetFTDI = 0x80;

        /// <summary>
        /// Last known level of each pin; Init writes the output values from these fields.
        /// </summary>
        public static bool State_GPIO0_Int_OnOff = false;
        public static bool State_GPIO1_Enab = true;
        public static bool State_GPIO2_Pillar_OnOff = true;
        public static bool State_GPIO3_Beeper = true;
        public static bool State_GPIO4_Kill_OnOff = true;
        public static bool State_GPIO5_ResetUSB = true;

        /// <summary>
        /// True while GPIO 0 has gone false and not yet returned; OnOffStartTick holds the tick
        /// when that began.
        /// </summary>
        private static bool OnOffPushed = false;
        private static int OnOffStartTick = 0;
        private static bool BeepStarted = false;
        private static int BeepStartTick = 0;
        private static int BeepTimes = 0;
        private static int BeepDuration = 0;
        private static int TimerReadStartTick = 0;
    }
}
