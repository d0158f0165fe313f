/*
 * Drives a probing measuring machine through measurement tasks (tMessaufgabe) and the motion
 * sequences (tAblauf) they are built from. State is kept in two levels of static fields. A task or
 * sequence is queued in NextMessaufgabe or NextAblauf and is promoted to AktMessaufgabe or
 * AktAblauf once the slot is free. ThreadExecute polls roughly every millisecond: it steps the
 * task, promotes sequences and handles step 0 of each sequence, which queues the measuring rate
 * and drive commands through DM.AddNextParamAction. Every later step runs in DM_NewVal, once per
 * new position value. That method finds contact either when the position stays steady (AntastCtrl)
 * or at a turning point (bore and shaft sweeps). Results reach the main window through
 * D.PostMessage with the WM_ constants, and the two paths share all static fields.
 */
using System;
using System.Threading;
using System.Windows;
using System.IO;
using System.IO.Compression;


namespace _817_WPF
{
  public static class Abl
  {
  #region Definitionen

    /// <summary>
    /// Message ids posted to App.AppWindowHandle. WM_Abl_Data carries a sample index and a
    /// position, with index -1 for the averaged contact position. WM_Abl_Ready carries the finished
    /// sequence and the current task. WM_Mess_Ready carries the task and its result.
    /// </summary>
    public const int WM_Abl_Tick = 0x87D0;
    public const int WM_Abl_Ready = 0x87D1;
    public const int WM_Abl_Data = 0x87D2;
    public const int WM_Abl_DataReady = 0x87D3;
    public const int WM_Abl_WrongDir = 0x87D4;
    public const int WM_Abl_Step = 0x87D5;
    public const int WM_Mess_Ready = 0x8834;
    public const int WM_Zielpunkt_Ready = 0x8835;
    public const int WM_DauerlaufFahrt_Ready = 0x8836;
    public enum tNullpunktTyp : int { ntNone = -1 }

  
    /// <summary>
    /// Motion sequences. Oben variants drive up and Unten variants drive down, except that
    /// WelleVonUnten drives up and WelleVonOben drives down. AbhebenOben drives down and
    /// AbhebenUnten drives up. MitAbheben variants queue a lift-off after contact when D.Abhebung
    /// is set.
    /// </summary>
    public enum tAblauf : int
    {
      abNone = 0x0000,
      abAntastenOben = 0x0001, 
      abAntastenUnten,
      abAntastenObenMitAbheben,
      abAntastenUntenMitAbheben,
      abBohrungOben,
      abBohrungUnten,
      abWelleVonUnten,
      abWelleVonOben,
      abBohrungObenMitAbheben,
      abBohrungUntenMitAbheben,
      abWelleVonUntenMitAbheben,
      abWelleVonObenMitAbheben,
      abAbhebenOben,
      abAbhebenUnten,
      abBohrungsMittelpunkt,
      abZielPunkt,
      aEnumCount
    }

    /// <summary>
    /// Measurement tasks stepped by ThreadExecute. Each task queues one or more tAblauf sequences
    /// and reads AntastPos once each one reports ready.
    /// </summary>
    public enum tMessaufgabe : int
    {
      maNone = 0x0000, 
      maAntastenOben = 0x0001,
      maAntastenUnten, 
      maAntastenObenXmal,
      maAntastenUntenXmal,
      maAntastenObenOhneStop,
      maAntastenUntenOhneStop,
      maNut,
      maSteg, 
      maBohrungOben,
      maBohrungUnten, 
      maWelleVonUnten,
      maWelleVonOben, 
      maBohrungDurchm,
      maBohrungMitte, 
      maWelle, 
      maBohrungsMittelpunkt,
      maZielPunkt, 
      maDemoAblauf,
      maDauerlauf,
      EnumCount
    }

    /// <summary>
    /// Current position from DM_NewVal, measured relative to D.Nullpunkt when D.NullpunktSaved is
    /// set and raw otherwise. Demo mode overwrites it in End.
    /// </summary>
    public static int AktPos;
    /// <summary>
    /// Result of the last sequence in AktPos units: the running average at steady contact for
    /// Antasten, the turning point for bore and shaft sweeps, and the plain average for
    /// abBohrungsMittelpunkt. Bore and shaft step 1 set it to int.MaxValue.
    /// </summary>
    public static int AntastPos;
    /// <summary>
    /// Rounded mean of the newest MiwMwCnt temperature-compensated machine values in
    /// aAktMaschinenPos at the moment of contact.
    /// </summary>
    public static int AntastMaschinenPos;
    public static int MemPos;
    public static int MinPos;
    public static int MaxPos;
    /// <summary>
    /// Distance the position must move back from the tracked extreme before a bore or shaft sweep
    /// accepts it. It is set to D.TasterDurchmesser / 16 when the sweep starts.
    /// </summary>
    public static int UmkehrDelta;
    public static int StartPos;
    /// <summary>
    /// Previous AktPos. DM_NewVal rewrites it at its very end, so within one call it always holds
    /// the sample before the current one.
    /// </summary>
    public static int LastPos;
    /// <summary>
    /// Used three ways: as a position jump in NextStepIfAntastStarted, as a millisecond delay in
    /// HandleQuickMode, and as an offset in RandomPos.
    /// </summary>
    public const int StartDelta = 100;
    public static Thread thread;
    /// <summary>
    /// Debounce time in milliseconds that sizes the steadiness window as Rate * Entprellzeit / 1000
    /// samples. For example, Rate 100 and Entprellzeit 200 give 20 samples.
    /// </summary>
    public static int Entprellzeit;
    public static tAblauf NextAblauf = tAblauf.abNone;
    static tAblauf AktAblauf = tAblauf.abNone;
    /// <summary>
    /// Copy of AktAblauf that goes into WM_Abl_Ready, because AktAblauf may already be reset to
    /// abNone by the time the message is posted.
    /// </summary>
    static tAblauf PostAblauf = tAblauf.abNone;
    /// <summary>
    /// Set to 1 when a target run stops because the position stalled. It is reported as "ERR3"
    /// under remote control and cleared when a new task is promoted.
    /// </summary>
    static int AblaufError = 0;
    /// <summary>
    /// Environment.TickCount at the start of a sequence or step. The start timeout, the demo
    /// timeouts and the pauses between tasks measure from it.
    /// </summary>
    public static int AblaufTick = 0;
    /// <summary>
    /// Step within AktAblauf. Step 0 is handled in ThreadExecute and steps from 1 on are handled in
    /// DM_NewVal.
    /// </summary>
    public static int AblaufStep = 0;
    public static int MessaufgabeTick = 0;
    public static int WaitStartTick = 0;
    /// <summary>
    /// Set once a bore or shaft sweep has moved more than D.RichtungsUmkehr away from its first
    /// extreme. Only then is the opposite extreme tracked.
    /// </summary>
    public static bool GingAbwärts = false;
    public static bool GingAufwärts = false;
    /// <summary>
    /// Per-probe results with the tip offset added. Repeated probing writes index MessaufgabeStep /
    /// 2, which reaches at most 14 for step 29.
    /// </summary>
    public static int[] aAntastPos = new int[30];
    public static long AntastPosSum = 0;
    /// <summary>
    /// Counts turning points found in bore and shaft sweeps and is reset at the start of each
    /// sweep.
    /// </summary>
    public static int MinMaxSrchCount = 0;

    /// <summary>
    /// Runs ThreadExecute on a new highest-priority thread. Calling it twice starts two polling
    /// loops over the same static state.
    /// </summary>
    public static void StartThread()
    {
      thread = new Thread(ThreadExecute);
      thread.Priority = ThreadPriority.Highest;
      thread.Start();
    }
    
    /// <summary>
    /// Thread.Abort is the only way out of ThreadExecute's endless loop.
    /// </summary>
    public static void StopThread()
    {
      thread.Abort();
    }

    /// <summary>
    /// Posts the result. In continuous measuring mode the task stays active, so ThreadExecute can
    /// repeat it after the interval.
    /// </summary>
    public static void MessReady(int Messaufgabe,int Ergebnis)
    {
      D.PostMessage(App.AppWindowHandle, WM_Mess_Ready, Messaufgabe, Ergebnis);
      if (!Dauermessen)
      {
        AktMessaufgabe = tMessaufgabe.maNone;
      }  
    }
    /// <summary>
    /// Clears the queued and active task and sequence. ClearAllActions runs first, so the idle-rate
    /// measure and the motor stop become the only pending commands. It also clears the continuous,
    /// quick-start and remote-control flags.
    /// </summary>
    public static void Abort()
    {
      NextMessaufgabe = tMessaufgabe.maNone;
      NextAblauf = tAblauf.abNone;
      MessaufgabeStepWait = false;
      AktMessaufgabe = tMessaufgabe.maNone;
      DM.ClearAllActions();
      DM.AddNextParamAction(DM.tAction.aMeasure, new byte[1] { D.aMwRate[(int)D.MwRateLeerlauf].Rate }, 1);
      DM.AddNextParamAction(DM.tAction.aStopMotor, null, 0);
      AktAblauf = tAblauf.abNone;
      Dauermessen = false;
      QuickStarted = false;
      Fernsteuerung = false;
    }

    #endregion

    #region Sonderfunktionen Antasten
    
    /// <summary>
    /// True when the active task is one of the probing kinds. Otherwise the queued task is checked
    /// against the same list. Tasks such as maSteg, maBohrungDurchm, maWelle and maZielPunkt give
    /// false.
    /// </summary>
    public static bool AntastAblauf()
    {
      switch (AktMessaufgabe)
      {
        case tMessaufgabe.maAntastenOben:
        case tMessaufgabe.maAntastenUnten:
        case tMessaufgabe.maAntastenObenXmal:
        case tMessaufgabe.maAntastenUntenXmal:
        case tMessaufgabe.maAntastenObenOhneStop:
        case tMessaufgabe.maAntastenUntenOhneStop:
        case tMessaufgabe.maNut:
        case tMessaufgabe.maBohrungOben:
        case tMessaufgabe.maBohrungUnten:
        case tMessaufgabe.maWelleVonUnten:
        case tMessaufgabe.maWelleVonOben:
        case tMessaufgabe.maBohrungsMittelpunkt:
          return true;
        default:
          switch (NextMessaufgabe)
          {
            case tMessaufgabe.maAntastenOben:
            case tMessaufgabe.maAntastenUnten:
            case tMessaufgabe.maAntastenObenXmal:
            case tMessaufgabe.maAntastenUntenXmal:
            case tMessaufgabe.maAntastenObenOhneStop:
            case tMessaufgabe.maAntastenUntenOhneStop:
            case tMessaufgabe.maNut:
            case tMessaufgabe.maBohrungOben:
            case tMessaufgabe.maBohrungUnten:
            case tMessaufgabe.maWelleVonUnten:
            case tMessaufgabe.maWelleVonOben:
            case tMessaufgabe.maBohrungsMittelpunkt:
              return true;
          }
          return false;
      }
    }
    /// <summary>
    /// Length of the steadiness window in samples. It must not exceed 500, the length of
    /// aAktMaschinenPos.
    /// </summary>
    public static int AntastPosCnt;
    /// <summary>
    /// Largest spread between the maximum and the minimum still counted as steady, in machine
    /// units.
    /// </summary>
    public static int AntastDelta;
    /// <summary>
    /// Length of the aPos ring. It also serves as the factor 1000 that converts seconds to
    /// milliseconds in the window and interval formulas.
    /// </summary>
    public const int aPosCnt = 1000;
    /// <summary>
    /// aAktPosIdx is the slot last written in aAktMaschinenPos and starts at -1, so the first write
    /// lands at 0. aAktPosCnt is the number of filled slots, capped at AntastPosCnt.
    /// </summary>
    public static int aAktPosIdx, aAktPosCnt;
    public static Random rnd = new Random();

    /// <summary>
    /// Demo position near a multiple of 100000, from -100 to 2000100. A draw of 3 and 58 gives
    /// 300000 - 100 + 58 = 299958.
    /// </summary>
    public static int RandomPos()
    {
      return rnd.Next(21) * 100000 - StartDelta + rnd.Next(201);
    }
    /// <summary>
    /// Ends the active probing task at once, using the current position plus the tip offset as the
    /// result. Top-side kinds use TasterOffsetPlusDurchmesser(true, false), the others use (false,
    /// false) and the hole center uses (false, true). Other tasks are neither reported nor aborted
    /// outside demo mode.
    /// </summary>
    public static void End()
    {
      if (D.Demo) AktPos = RandomPos();
      switch (AktMessaufgabe)
      {
        case tMessaufgabe.maAntastenOben:
        case tMessaufgabe.maAntastenUnten:
        case tMessaufgabe.maAntastenObenXmal:
        case tMessaufgabe.maAntastenUntenXmal:
        case tMessaufgabe.maAntastenObenOhneStop:
        case tMessaufgabe.maAntastenUntenOhneStop:
        case tMessaufgabe.maBohrungOben:
        case tMessaufgabe.maBohrungUnten:
        case tMessaufgabe.maWelleVonUnten:
        case tMessaufgabe.maWelleVonOben:
          if ((AktMessaufgabe == tMessaufgabe.maAntastenOben)
          || (AktMessaufgabe == tMessaufgabe.maAntastenObenOhneStop)
          || (AktMessaufgabe == tMessaufgabe.maAntastenObenXmal)
          || (AktMessaufgabe == tMessaufgabe.maBohrungOben)
          || (AktMessaufgabe == tMessaufgabe.maWelleVonUnten)
          ) MessReady((int)AktMessaufgabe, AktPos + D.TasterOffsetPlusDurchmesser(true, false));
          else MessReady((int)AktMessaufgabe, AktPos + D.TasterOffsetPlusDurchmesser(false, false));
          Abort();
          break;
        case tMessaufgabe.maBohrungsMittelpunkt:
          MessReady((int)AktMessaufgabe, AktPos + D.TasterOffsetPlusDurchmesser(false, true));
          Abort();
          break;
        default:
          if (D.Demo)
          {
            aAntastPos[0] = RandomPos();
            aAntastPos[1] = RandomPos();
            MessReady((int)AktMessaufgabe, AktPos + D.TasterOffsetPlusDurchmesser(false, true));
          }
          break;
      }
    }

    /// <summary>
    /// True only when no task or sequence is active or queued.
    /// </summary>
    public static bool Ready()     {
      return ((AktMessaufgabe == tMessaufgabe.maNone) 
          && (AktAblauf == tAblauf.abNone)
          && (NextMessaufgabe == tMessaufgabe.maNone)
          && (NextAblauf == tAblauf.abNone));
    }
    /// <summary>
    /// A running lift-off still counts as ready. This lets a task read AntastPos as soon as contact
    /// is found while the probe is still lifting.
    /// </summary>
    public static bool AblaufReady()
    {
      return (NextAblauf == tAblauf.abNone) && ((AktAblauf == tAblauf.abNone) || (AktAblauf == tAblauf.abAbhebenOben) || (AktAblauf == tAblauf.abAbhebenUnten));
    }
    /// <summary>
    /// Stricter than AblaufReady: a lift-off must also have finished.
    /// </summary>
    public static bool AbhebenReady()
    {
      return (NextAblauf == tAblauf.abNone) && (AktAblauf == tAblauf.abNone);
    }
    /// <summary>
    /// Resets the steadiness ring for AntastCtrl and sets the window length and the allowed spread.
    /// The ring contents are not cleared, because only the first aAktPosCnt slots are read.
    /// </summary>
    public static void InitAntastCtrl(int PosCnt, int DeltaRoh)
    {
      AntastPosCnt = PosCnt;
      aAktPosIdx = -1;
      aAktPosCnt = 0;
      AntastDelta = DeltaRoh;
    }
    /// <summary>
    /// Writes the sample into a ring of AntastPosCnt slots and scans the filled slots for their
    /// minimum and maximum. It returns true once the ring is full and the spread is at most
    /// AntastDelta. With a window of 3 and a spread of 5, the samples 100, 103, 107 give a spread
    /// of 7 and false. A following 108 overwrites slot 0, leaving 108, 103, 107 with a spread of 5,
    /// which gives true.
    /// </summary>
    public static bool AntastCtrl(int AktMaschinenPos)
    {
      if (aAktPosCnt < AntastPosCnt) aAktPosCnt++;
      if (aAktPosIdx < AntastPosCnt - 1) aAktPosIdx++;
      else aAktPosIdx = 0;
      aAktMaschinenPos[aAktPosIdx] = AktMaschinenPos;
      int iPosMin = aAktMaschinenPos[0];
      int iPosMax = aAktMaschinenPos[0];

      for (int i = 1; i < aAktPosCnt; i++)
      {
        if (aAktMaschinenPos[i] > iPosMax) iPosMax = aAktMaschinenPos[i];
        if (aAktMaschinenPos[i] < iPosMin) iPosMin = aAktMaschinenPos[i];
      }
      return (aAktPosCnt == AntastPosCnt) && (!(iPosMax - iPosMin > AntastDelta));
    }

    /// <summary>
    /// Ring of the machine values after temperature compensation, used for steadiness and stall
    /// checks and for the contact data sent to the window.
    /// </summary>
    public static int[] aAktMaschinenPos = new int[500];

    /// <summary>
    /// int.MaxValue means not yet set. The first HandleQuickMode call seeds these fields with
    /// AktPos.
    /// </summary>
    private static int AltQuickPos = int.MaxValue;
    private static int MinQuickPos = int.MaxValue;
    private static int MaxQuickPos = int.MaxValue;
    public static int LastQuickTick = 0;
    /// <summary>
    /// History of the last 1000 AktPos values, read by PosAlt. aPosIdx is the next slot to write.
    /// </summary>
    public static int[] aPos = new int[1000];
    public static int aPosIdx = 0;

    /// <summary>
    /// Handles one new machine value. It applies temperature compensation, logs the value and
    /// derives AktPos. It then tracks the idle direction, runs quick mode, advances the current
    /// sequence's step and finally stores LastPos. Sequence steps from 1 on exist only here, so a
    /// sequence only advances while values arrive.
    /// </summary>
    public static void DM_NewVal(int AktMaschinenPos)
    {
      bool MinMaxTreffer = false;
      switch (D.TempKomp)
      {
        case D.tTempKomp.tkUmgebung:
          break;
        case D.tTempKomp.tkWerkstück:
          // Workpiece compensation applies only with a saved zero point and both material values
          // set, int.MaxValue meaning unset. For example, a distance of 100000 from zero, an alpha
          // of 12 and a temperature of 25 give 100000 * 12 / 1e6 * (20 - 25) = -6.
          if (D.NullpunktSaved)
          {
            if ((D.AlphaWrkst != int.MaxValue) && (D.TempWrkst != int.MaxValue))
            {
              int kD = AktMaschinenPos - D.Nullpunkt;
              AktMaschinenPos += (int)(kD * D.AlphaWrkst / 1e6 * (20 - D.TempWrkst));
            }
          }
          break;
      }
      D.AddToMwLog(AktMaschinenPos);
      if (D.NullpunktSaved) AktPos = AktMaschinenPos - D.Nullpunkt;
      else AktPos = AktMaschinenPos;
      // While no task runs, the direction flag flips only after more than 10 consecutive samples,
      // each more than 10 units against the current direction. Any sample that does not continue
      // the run resets the counter. In that case the 11th such sample flips the flag.
      if (AktMessaufgabe == tMessaufgabe.maNone)
      {
        if (FährtAufwärts)
        {
          if (AktPos < LastPos - 10) AbwärtsZähler++; else AbwärtsZähler = 0;
          if (AbwärtsZähler > 10)
          {
            FährtAufwärts = false;
            AbwärtsZähler = 0;
          }
        }
        else
        {
          if (AktPos > LastPos + 10) AufwärtsZähler++; else AufwärtsZähler = 0;
          if (AufwärtsZähler > 10)
          {
            FährtAufwärts = true;
            AufwärtsZähler = 0;
          }
        }
      }
      else
      {
        AufwärtsZähler = 0;
      }
      HandleQuickMode();
      switch (AktAblauf)
      {
        case tAblauf.abAntastenOben:
        case tAblauf.abAntastenUnten:
        case tAblauf.abAntastenObenMitAbheben:
        case tAblauf.abAntastenUntenMitAbheben:
          {
            PostAblauf = AktAblauf;
            switch (AblaufStep)
            {
              // Waits for the drive to start, which also advances to step 2 and resets the
              // averages, and then sizes the steadiness window. Fine probing uses a half-second
              // window, Rate / 2 samples, and the a01 resolution delta. Normal probing uses the
              // configured debounce time and resolution.
              case 1:
                if (NextStepIfAntastStarted())
                {
                  if (D.FeinAntasten)
                  {
                    Entprellzeit = 500;
                    InitAntastCtrl(D.aMwRate[(int)D.MwRateMessen].Rate / 2, D.aAuflösung[(int)D.tAuflösung.a01].AntastDelta);
                  }
                  else
                  {
                    Entprellzeit = D.aEntprellzeit[(int)D.Entprellzeit].Ticks;
                    InitAntastCtrl(D.aMwRate[(int)D.MwRateMessen].Rate * Entprellzeit / aPosCnt, D.aAuflösung[(int)D.Auflösung].AntastDelta);

                  }
                }
                break;
              case 2:
              case 3:
                // Running average over the first MiwMwCnt slots of aMiw. The oldest value is taken
                // out of MiwSum before the new one is added, so MiwMwCnt must not exceed 100.
                MiwSum -= aMiw[aMiwIdx];
                aMiw[aMiwIdx] = AktPos;
                MiwSum += aMiw[aMiwIdx];
                aMiwIdx++;
                if (aMiwIdx >= D.aMiwMwCnt[(int)D.MiwMwCnt].MiwMwCnt) aMiwIdx = 0;

                if (AntastCtrl(AktMaschinenPos))
                {
                  // In fine mode, the first steady contact in step 2 only ends the coarse
                  // approach. The drive is sent again in the same direction at the fine speed, and
                  // the ring is restarted with the normal window. Contact counts only in step 3.
                  if (D.FeinAntasten && (AblaufStep == 2))
                  {
                    switch (AktAblauf)
                    {
                      case tAblauf.abAntastenOben:
                      case tAblauf.abAntastenObenMitAbheben:
                        DM.AddNextParamAction(DM.tAction.aDriveUp, new byte[1] { (byte)D.aAntastGeschw[(int)D.FeinAntastGeschw].Geschw }, 1);
                        break;
                      case tAblauf.abAntastenUnten:
                      case tAblauf.abAntastenUntenMitAbheben:
                        DM.AddNextParamAction(DM.tAction.aDriveDown, new byte[1] { (byte)D.aAntastGeschw[(int)D.FeinAntastGeschw].Geschw }, 1);
                        break;
                    }
                    aAktPosCnt = 0;
                    aAktPosIdx = -1;
                    AblaufStep++;
                    Entprellzeit = D.aEntprellzeit[(int)D.Entprellzeit].Ticks;
                    AntastPosCnt = D.aMwRate[(int)D.MwRateMessen].Rate * Entprellzeit / aPosCnt;
                    AntastDelta = D.aAuflösung[(int)D.Auflösung].AntastDelta;
                  }
                  else
                  {
                    // MiwSum is rebuilt below from the newest MiwMwCnt ring values. The index
                    // walks backward from aAktPosIdx and wraps to aAktPosCnt - 1, which gives the
                    // machine-unit contact position.
                    AntastPos = (int)Math.Round((double)MiwSum / D.aMiwMwCnt[(int)D.MiwMwCnt].MiwMwCnt);
                    D.PostMessage(App.AppWindowHandle, WM_Abl_Data, -1, AntastPos);
                    int iIdx = aAktPosIdx;
                    MiwSum = 0;
                    for (int i = 0; i < (D.aMiwMwCnt[(int)D.MiwMwCnt].MiwMwCnt); i++)
                    {
                      MiwSum += aAktMaschinenPos[iIdx];
                      iIdx--;
                      if (iIdx < 0) iIdx = aAktPosCnt - 1;
                    }
                    AntastMaschinenPos = (int)Math.Round((double)MiwSum / D.aMiwMwCnt[(int)D.MiwMwCnt].MiwMwCnt);
                    AblaufTick = Environment.TickCount;
                    D.AddMwLogIdx(AntastMaschinenPos);
                    // In continuous measuring with the motor left running, only ready is posted.
                    // The motor is not stopped and AktAblauf keeps running, so ThreadExecute's
                    // step 30 can restart the probe from step 2.
                    if ((Abl.Dauermessen) && (D.MotorAnlassen) && ((AktAblauf == tAblauf.abAntastenObenMitAbheben) || (AktAblauf == tAblauf.abAntastenUntenMitAbheben) || (AktAblauf == tAblauf.abAntastenOben) || (AktAblauf == tAblauf.abAntastenUnten)))
                    {
                      D.PostMessage(App.AppWindowHandle, WM_Abl_Ready, (int)PostAblauf, (int)AktMessaufgabe);
                    }
                    else
                    {
                      if ((AktMessaufgabe != tMessaufgabe.maAntastenObenOhneStop) && (AktMessaufgabe != tMessaufgabe.maAntastenUntenOhneStop))
                        DM.AddNextParamAction(DM.tAction.aStopMotor, null, 0);
                      // With lift-off enabled, MitAbheben sequences queue the lift-off on the
                      // matching side. Otherwise the idle rate is set and ready is posted.
                      // AktAblauf is cleared in every case, so ThreadExecute can promote the
                      // lift-off.
                      if (D.Abhebung)
                      {
                        if ((AktAblauf == tAblauf.abAntastenObenMitAbheben) || (AktAblauf == tAblauf.abAntastenUntenMitAbheben))
                        {
                          switch (AktAblauf)
                          {
                            case tAblauf.abAntastenObenMitAbheben:
                              NextAblauf = tAblauf.abAbhebenOben;
                              break;
                            case tAblauf.abAntastenUntenMitAbheben:
                              NextAblauf = tAblauf.abAbhebenUnten;
                              break;
                            default:
                              {
                                QuickStarted = false;
                                DM.AddNextParamAction(DM.tAction.aMeasure, new byte[1] { D.aMwRate[(int)D.MwRateLeerlauf].Rate }, 1);
                                D.PostMessage(App.AppWindowHandle, WM_Abl_Ready, (int)PostAblauf, (int)AktMessaufgabe);
                              }
                              break;
                          }
                        }
                        else
                        {
                          if ((AktMessaufgabe == tMessaufgabe.maAntastenObenXmal) && (MessaufgabeStep < 5)) NextAblauf = tAblauf.abAbhebenOben;
                          else if ((AktMessaufgabe == tMessaufgabe.maAntastenUntenXmal) && (MessaufgabeStep < 5)) NextAblauf = tAblauf.abAbhebenUnten;
                          else
                          {
                            if ((AktMessaufgabe != tMessaufgabe.maAntastenObenOhneStop) && (AktMessaufgabe != tMessaufgabe.maAntastenUntenOhneStop))
                              DM.AddNextParamAction(DM.tAction.aMeasure, new byte[1] { D.aMwRate[(int)D.MwRateLeerlauf].Rate }, 1);
                            D.PostMessage(App.AppWindowHandle, WM_Abl_Ready, (int)PostAblauf, (int)AktMessaufgabe);
                          }
                        }
                        AktAblauf = tAblauf.abNone;
                      }
                      else
                      {
                        QuickStarted = false;
                        D.PostMessage(App.AppWindowHandle, WM_Abl_Ready, (int)PostAblauf, (int)AktMessaufgabe);
                        DM.AddNextParamAction(DM.tAction.aStopMotor, null, 0);
                        if (((AktMessaufgabe != tMessaufgabe.maAntastenObenXmal)
                        && (AktMessaufgabe != tMessaufgabe.maAntastenUntenXmal))
                        || (MessaufgabeStep == ((D.KalibMwCnt << 1) - 1)))
                        {
                          DM.AddNextParamAction(DM.tAction.aMeasure, new byte[1] { D.aMwRate[(int)D.MwRateLeerlauf].Rate }, 1);
                          AktAblauf = tAblauf.abNone;
                        }
                        else
                        {
                          AblaufStep = 4;
                          WaitStartTick = Environment.TickCount;
                        }
                      }
                    }
                    // The ring is full here, so the oldest sample is at aAktPosIdx + 1. Both loops
                    // send the samples in time order, indexed from 0, and WM_Abl_DataReady marks
                    // the end.
                    int i2 = 0;
                    for (int i = aAktPosIdx + 1; i < aAktPosCnt; i++)
                    {
                      D.PostMessage(App.AppWindowHandle, WM_Abl_Data, i2, aAktMaschinenPos[i]);
                      i2++;
                    }
                    for (int i = 0; i <= aAktPosIdx; i++)
                    {
                      D.PostMessage(App.AppWindowHandle, WM_Abl_Data, i2, aAktMaschinenPos[i]);
                      i2++;
                    }
                    D.PostMessage(App.AppWindowHandle, WM_Abl_DataReady, 0, 0);
                    // With command logging on, the same ordered samples are written tab-separated
                    // to a file named with the current time.
                    if (D.DoCmdLog)
                    {
                      StreamWriter QSW = new StreamWriter(D.CommonDataPath + "\\AntastLog_" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".Txt");
                      i2 = 0;
                      for (int i = aAktPosIdx + 1; i < aAktPosCnt; i++)
                      {
                        QSW.WriteLine("{0}\t{1}", i2, aAktMaschinenPos[i]);
                        i2++;
                      }
                      for (int i = 0; i <= aAktPosIdx; i++)
                      {
                        QSW.WriteLine("{0}\t{1}", i2, aAktMaschinenPos[i]);
                        i2++;
                      }
                      QSW.Close();
                    }
                  }
                }
                break;
              // Pause between probes of a repeated task, ended after 2000 ms.
              case 4: // WartePause
                if (Environment.TickCount > WaitStartTick + 2000)
                {
                  AktAblauf = tAblauf.abNone;
                }
                break;
            }
          }
          break;
        case tAblauf.abBohrungOben:
        case tAblauf.abBohrungUnten:
        case tAblauf.abWelleVonUnten:
        case tAblauf.abWelleVonOben:
        case tAblauf.abBohrungObenMitAbheben:
        case tAblauf.abBohrungUntenMitAbheben:
        case tAblauf.abWelleVonUntenMitAbheben:
        case tAblauf.abWelleVonObenMitAbheben:
          {
            PostAblauf = AktAblauf;
            switch (AblaufStep)
            {
              // Waits for the drive to start and then sets a window half as long as normal with
              // five times the spread. This only needs the probe to rest, not a precise contact.
              case 1: // StartStep
                if (NextStepIfAntastStarted())
                {
                  AntastPos = int.MaxValue;
                  Entprellzeit = D.aEntprellzeit[(int)D.Entprellzeit].Ticks;
                  InitAntastCtrl(D.aMwRate[(int)D.MwRateMessen].Rate * Entprellzeit / aPosCnt / 2, D.aAuflösung[(int)D.Auflösung].AntastDelta * 5);
                  UmkehrDelta = D.TasterDurchmesser / 16;
                  MinMaxSrchCount = 0;
                }
                break;
              case 2: // Wartestep
                // Once the probe rests, every extreme starts from this position. A beep and
                // WM_Abl_Step 0 signal that the sweep can begin.
                if (AntastCtrl(AktMaschinenPos))
                {
                  AblaufStep++;
                  AntastPos = AktPos;
                  StartPos = AktPos;
                  MinPos = AktPos;
                  MaxPos = AktPos;
                  GingAbwärts = false;
                  GingAufwärts = false;
                  BMC.Beep(1, 150, 0);
                  D.PostMessage(App.AppWindowHandle, WM_Abl_Step, 0, 0);
                }
                break;
              case 3: // Antaststep
                bool Gefunden = false;
                switch (AktAblauf)
                {
                  // Upward sweep. The lowest point is followed first. Once the position rises more
                  // than D.RichtungsUmkehr above it, the highest point is followed and accepted
                  // when the position drops more than UmkehrDelta below it. For example, with
                  // RichtungsUmkehr 50 and UmkehrDelta 20: a minimum of 1000, a rise to 1060, a
                  // peak of 1500 and then 1479 give AntastPos 1500.
                  case tAblauf.abBohrungOben:
                  case tAblauf.abWelleVonOben:
                  case tAblauf.abBohrungObenMitAbheben:
                  case tAblauf.abWelleVonObenMitAbheben:
                    {
                      if (AktPos < MinPos)
                      {
                        MinPos = AktPos;
                        AntastPos = AktPos;
                      }
                      if (AktPos > (MinPos + D.RichtungsUmkehr))
                      {
                        GingAufwärts = true;
                        D.PostMessage(App.AppWindowHandle, WM_Abl_Step, 1, 0);
                      }
                      if (GingAufwärts)
                      {
                        if (AktPos > AntastPos)
                        {
                          AntastPos = AktPos;
                        }
                        Gefunden = (AktPos < (AntastPos - UmkehrDelta));
                        if (Gefunden)
                        {
                          MemPos = AntastPos;
                          D.PostMessage(App.AppWindowHandle, WM_Abl_Step, 2, 0);
                        }
                      }
                    }
                    break;
                  // Mirror of the upward sweep: the highest point is followed first, then the
                  // lowest point, which is accepted when the position rises more than UmkehrDelta
                  // above it. No WM_Abl_Step messages are posted here.
                  case tAblauf.abBohrungUnten:
                  case tAblauf.abWelleVonUnten:
                  case tAblauf.abBohrungUntenMitAbheben:
                  case tAblauf.abWelleVonUntenMitAbheben:
                    {
                      if (AktPos > MaxPos)
                      {
                        MaxPos = AktPos;
                        AntastPos = AktPos;
                      }
                      if (AktPos < (MaxPos - D.RichtungsUmkehr))
                      {
                        GingAbwärts = true;
                      }
                      if (GingAbwärts)
                      {
                        if (AktPos < AntastPos)
                        {
                          AntastPos = AktPos;
                        }
                        Gefunden = (AktPos > (AntastPos + UmkehrDelta));
                        if (Gefunden)
                        {
                          MemPos = AntastPos;
                        }
                      }
                    }
                    break;
                }
                if (Gefunden)
                {
                  MinMaxSrchCount++;
                  AblaufStep++;
                }
                break;
              // Reached on the sample after the turning point is found. The motor stops. With
              // lift-off enabled, the MitAbheben variants lift off against their drive direction,
              // and every other variant ends here.
              case 4: // EndStep
                AblaufTick = Environment.TickCount;
                DM.AddNextParamAction(DM.tAction.aStopMotor, null, 0);
                if (D.Abhebung)
                {
                  switch (AktAblauf)
                  {
                    case tAblauf.abBohrungObenMitAbheben:
                    case tAblauf.abWelleVonUntenMitAbheben:
                      NextAblauf = tAblauf.abAbhebenOben;
                      break;
                    case tAblauf.abBohrungUntenMitAbheben:
                    case tAblauf.abWelleVonObenMitAbheben:
                      NextAblauf = tAblauf.abAbhebenUnten;
                      break;
                    default:
                      {
                        QuickStarted = false;
                        AktAblauf = tAblauf.abNone;
                        DM.AddNextParamAction(DM.tAction.aMeasure, new byte[1] { D.aMwRate[(int)D.MwRateLeerlauf].Rate }, 1);
                        D.PostMessage(App.AppWindowHandle, WM_Abl_Ready, (int)PostAblauf, (int)AktMessaufgabe);
                      }
                      break;
                  }
                  AktAblauf = tAblauf.abNone;
                }
                else
                {
                  AktAblauf = tAblauf.abNone;
                  DM.AddNextParamAction(DM.tAction.aMeasure, new byte[1] { D.aMwRate[(int)D.MwRateLeerlauf].Rate }, 1);
                  D.PostMessage(App.AppWindowHandle, WM_Abl_Ready, (int)PostAblauf, (int)AktMessaufgabe);
                }
                break;
            }
          }
          break;
        case tAblauf.abBohrungsMittelpunkt:
          {
            PostAblauf = AktAblauf;
            switch (AblaufStep)
            {
              // Sums MiwMwCnt samples after AntastInit and reports their rounded mean as
              // AntastPos. The motor is not driven in this sequence.
              case 1:
                MiwSum += AktPos;
                aMiwIdx++;
                if (aMiwIdx >= D.aMiwMwCnt[(int)D.MiwMwCnt].MiwMwCnt)
                {
                  DM.AddNextParamAction(DM.tAction.aMeasure, new byte[1] { D.aMwRate[(int)D.MwRateLeerlauf].Rate }, 1);
                  AntastPos = (int)Math.Round((double)MiwSum / D.aMiwMwCnt[(int)D.MiwMwCnt].MiwMwCnt);
                  D.PostMessage(App.AppWindowHandle, WM_Abl_Ready, (int)PostAblauf, (int)AktMessaufgabe);
                  AktAblauf = tAblauf.abNone;
                }
                break;
            }
          }
          break;
        case tAblauf.abAbhebenOben:
        case tAblauf.abAbhebenUnten:
          switch (AblaufStep)
          {
            case 1:
              // The lift distance comes from the normal setting, is replaced by the quick setting
              // when quick-started, and is replaced by the continuous setting in continuous
              // measuring, the last match winning. The lift ends once AktPos is farther than that
              // from AntastPos.
              int iAbheben = DM.mmToRoh(D.aAbheben_mm[(int)D.Abheben_mm].mm);
              if (QuickStarted) iAbheben = DM.mmToRoh(D.aAbheben_mm[(int)D.AbhebenQuick_mm].mm);
              if (Dauermessen) iAbheben = DM.mmToRoh(D.aAbheben_mm[(int)D.DauermessAbheben_mm].mm);
              if (Math.Abs(AktPos - AntastPos) > iAbheben)
              { 
                QuickStarted = false;
                D.PostMessage(App.AppWindowHandle, WM_Abl_Ready, (int)PostAblauf, (int)AktMessaufgabe);
                DM.AddNextParamAction(DM.tAction.aStopMotor, null, 0);
                // Repeated probing waits 2 s in step 2 before its next probe. The last probe and
                // all other tasks finish at once with the idle rate.
                if (((AktMessaufgabe != tMessaufgabe.maAntastenObenXmal)
                && (AktMessaufgabe != tMessaufgabe.maAntastenUntenXmal))
                || (MessaufgabeStep == ((D.KalibMwCnt << 1) - 1)))
                {
                  DM.AddNextParamAction(DM.tAction.aMeasure, new byte[1] { D.aMwRate[(int)D.MwRateLeerlauf].Rate }, 1);
                  AktAblauf = tAblauf.abNone;
                }
                else {
                  AblaufStep++;
                  WaitStartTick = Environment.TickCount;
                  Thread.Sleep(TimeSpan.FromMilliseconds(1));
                }
              }
              break;
            case 2: // WartePause
              {
                if (Environment.TickCount > WaitStartTick + 2000)
                {
                  AktAblauf = tAblauf.abNone;
                }
              }
              break;
          }
          break;
        case tAblauf.abZielPunkt:
          {
            // Stops as soon as the position passes the target in the direction chosen at the
            // start. A steady position before that, per the window set by the caller, counts as a
            // stall and sets AblaufError.
            if ((ZielPunktAufwärts && (AktPos > ZielPunktPosRoh)) || ((!ZielPunktAufwärts) && (AktPos < ZielPunktPosRoh)))
            {
              DM.AddNextParamAction(DM.tAction.aStopMotor, null, 0);
              AblaufTick = Environment.TickCount;
              AktAblauf = tAblauf.abNone;
            }
            else
            {
              if (AntastCtrl(AktMaschinenPos))
              {
                DM.AddNextParamAction(DM.tAction.aStopMotor, null, 0);
                AblaufTick = Environment.TickCount;
                AblaufError = 1;
                AktAblauf = tAblauf.abNone;
              }
            }
          }
          break;
      }
      LastPos = AktPos;
    }


    #endregion
    
    #region Ablaufsteuerung

    //Ablaufsteuerung
    public static tMessaufgabe NextMessaufgabe = tMessaufgabe.maNone;
    /// <summary>
    /// Task being run. It is taken from NextMessaufgabe when nothing is active, and cleared when
    /// the task reports, except in continuous measuring, or by Abort.
    /// </summary>
    public static tMessaufgabe AktMessaufgabe = tMessaufgabe.maNone;
    /// <summary>
    /// For the single and repeated probing tasks, even steps queue a sequence and odd steps wait
    /// for its result. Step 30 is the wait between probes in continuous measuring.
    /// </summary>
    public static int MessaufgabeStep = 0;
    /// <summary>
    /// maSteg and maWelle pause between their two probes until this flag is cleared. ThreadExecute
    /// only sets it, and Abort clears it.
    /// </summary>
    public static bool MessaufgabeStepWait = false;
    public static bool FährtAufwärts = false;
    public static int AufwärtsZähler = 0;
    public static int AbwärtsZähler = 0;
    /// <summary>
    /// Running-average ring of AktPos. Only the first MiwMwCnt slots are used.
    /// </summary>
    public static int[] aMiw = new int[100];
    public static int aMiwIdx = 0;
    public static long MiwSum = 0;
    public static Boolean Dauermessen = false;
    public static int DemoZielPunktPosIdx = 0;
    /// <summary>
    /// Demo target table: positions in mm, converted with DM.mmToRoh, and probing speeds, used
    /// pairwise by index.
    /// </summary>
    public static D.tAntastGeschw[] DemoZielPunktAntastGeschw = new D.tAntastGeschw[10] { D.tAntastGeschw.a15, D.tAntastGeschw.a20, D.tAntastGeschw.a5, D.tAntastGeschw.a50, D.tAntastGeschw.a8, D.tAntastGeschw.a15, D.tAntastGeschw.a8, D.tAntastGeschw.a20, D.tAntastGeschw.a15, D.tAntastGeschw.a5 };
    public static int[] DemoZielPunktPos = new int[10] { 10, 100, 50, 200, 100, 300, 200, 350, 150, 160 };
    public static byte ZielPunktGeschw=0;
    public static int ZielPunktPosRoh = 0;
    /// <summary>
    /// Chosen at the start of a target run as AktPos &lt; ZielPunktPosRoh, so a target equal to the
    /// current position drives down.
    /// </summary>
    public static Boolean ZielPunktAufwärts = true;
    /// <summary>
    /// When set, the result of a target run is answered on DataSend.ComPort with "POS\r", or with
    /// "ERR3\r" after a stall.
    /// </summary>
    public static Boolean Fernsteuerung = false;
    public static Boolean DauerlaufAufwärts = true;
    #endregion


    #region Schnellmodus

    /// <summary>
    /// Set when quick mode starts a probe on its own. It selects the quick lift distance and allows
    /// the quick abort check, and it is cleared whenever no sequence runs.
    /// </summary>
    public static Boolean QuickStarted = false;
    public static int QuickStartStep = 0;
    public static bool MoveStopped = true;
    /// <summary>
    /// Last motion seen while idle. It is reset to stopped only when a quick start fires, so each
    /// stop triggers at most one start.
    /// </summary>
    private static DM.tMoveState LastMoveState = DM.tMoveState.msStopped;

    /// <summary>
    /// Asks the main window to start a quick probe in the given direction, then marks the probe as
    /// quick-started.
    /// </summary>
    public static void QuickStart(Boolean Up)
    {
      App.AppWindow.QuickStart(Up);
      QuickStartStep++;
      QuickStarted = true;
    }

    /// <summary>
    /// Records AktPos in the aPos history on every sample, even with quick mode off, so PosAlt
    /// always has data. While idle, it starts a probe in the last direction once motion has stopped
    /// for more than StartDelta ms. While a quick-started sequence runs for more than 300 ms, it
    /// aborts if the position moved against the sequence's drive direction.
    /// </summary>
    public static void HandleQuickMode()
    {
      DM.tMoveState AktMoveState=DM.tMoveState.msStopped;

      aPosAdd(AktPos);
      if (AltQuickPos == int.MaxValue)
      {
        AltQuickPos = AktPos;
        MaxQuickPos = AktPos;
        MinQuickPos = AktPos;
      }
      if (!D.QuickMode || !D.QuickModeEnabled) return;
      if (AktAblauf == tAblauf.abNone)
      {
        QuickStarted = false;
        AktMoveState = DM.MoveState();
        switch (AktMoveState)
        {
          case DM.tMoveState.msMoveUp:
            LastQuickTick = Environment.TickCount;
            LastMoveState = AktMoveState;
            break;
          case DM.tMoveState.msMoveDown:
            LastQuickTick = Environment.TickCount;
            LastMoveState = AktMoveState;
            break;
          case DM.tMoveState.msStopped:
            if (LastMoveState != DM.tMoveState.msStopped)
              if (Environment.TickCount > LastQuickTick + StartDelta)
              {
                QuickStart(LastMoveState == DM.tMoveState.msMoveUp);
                LastMoveState = AktMoveState;
              }
            break;
        }
      }
      else
      {
        if (QuickStarted && (Environment.TickCount > LastQuickTick + 300))
        {
          switch (AktAblauf)
          {
            // These sequences drive up, abAbhebenUnten included. Moving down by more than
            // QuickDeltaPos mm within QuickDeltaTime seconds aborts them.
            case tAblauf.abAntastenOben:
            case tAblauf.abAntastenObenMitAbheben:
            case tAblauf.abBohrungOben:
            case tAblauf.abBohrungObenMitAbheben:
            case tAblauf.abAbhebenUnten:
              if (AktPos - PosAlt(D.aQuickDeltaTime[(int)D.QuickDeltaTime].Sek) < -DM.mmToRoh(D.aQuickDeltaPos[(int)D.QuickDeltaPos].mm))
              {
                LastQuickTick = Environment.TickCount;
                Abort();
              }
              break;
            // These sequences drive down, abAbhebenOben included. Moving up by more than the same
            // limit aborts them.
            case tAblauf.abAntastenUnten:
            case tAblauf.abAntastenUntenMitAbheben:
            case tAblauf.abBohrungUnten:
            case tAblauf.abBohrungUntenMitAbheben:
            case tAblauf.abAbhebenOben:
              if (AktPos - PosAlt(D.aQuickDeltaTime[(int)D.QuickDeltaTime].Sek) > DM.mmToRoh(D.aQuickDeltaPos[(int)D.QuickDeltaPos].mm))
              {
                LastQuickTick = Environment.TickCount;
                Abort();
              }
              break;
          }
        }
      }
      AltQuickPos = AktPos;
    }

    /// <summary>
    /// Writes to the ring and wraps at aPosCnt, so the oldest value is overwritten after 1000
    /// samples.
    /// </summary>
    public static void aPosAdd(int Pos)
    {
      aPos[aPosIdx] = Pos;
      aPosIdx++;
      if (aPosIdx >= aPosCnt) aPosIdx = 0;
    }

    /// <summary>
    /// Converts seconds to a sample count using the idle or measuring rate and reads that many
    /// slots back from the next write slot, wrapping once. For example, a rate of 50 and 0.4 s give
    /// 20. With aPosIdx 5 that is 5 - 20 = -15, which wraps to slot 985. The count must not exceed
    /// 1000.
    /// </summary>
    public static int PosAlt(double Sek)
    {
      int dIdx;
      if (AktAblauf == tAblauf.abNone) dIdx = (int)(D.aMwRate[(int)D.MwRateLeerlauf].Rate * Sek);
      else dIdx = (int)(D.aMwRate[(int)D.MwRateMessen].Rate * Sek);

      int iIdx = aPosIdx - dIdx;
      if (iIdx < 0) iIdx += aPosCnt;

      return aPos[iIdx];
    }

    #endregion

    #region Thread-Routine
    
    /// <summary>
    /// Endless loop with a 1 ms sleep. Each pass promotes a queued task, steps it, promotes a
    /// queued sequence and runs that sequence's step 0. Because a task queues its sequence before
    /// the sequence is promoted, both can happen in one pass.
    /// </summary>
    public static void ThreadExecute()
    {
      while (true)
      {
       Thread.Sleep(TimeSpan.FromMilliseconds(1));
        // selbstständige Messabfolge
        if ((AktMessaufgabe == tMessaufgabe.maNone) && (NextMessaufgabe != tMessaufgabe.maNone))
        {
          // A new task starts from step 0 with the sum and the error flag cleared.
          MessaufgabeStep = 0;
          AktMessaufgabe = NextMessaufgabe;
          NextMessaufgabe = tMessaufgabe.maNone;
          AntastPosSum = 0;
          MessaufgabeTick = 0;
          AblaufError = 0;
        }
        if (AktMessaufgabe != tMessaufgabe.maNone)
        {
          // Standby is suppressed while any task is active and released otherwise.
          D.SuppressStandby();
        }else
        {
          D.ResetStandbyMode();
        }
        switch (AktMessaufgabe)
        {
          case tMessaufgabe.maAntastenOben:
          case tMessaufgabe.maAntastenUnten:
          case tMessaufgabe.maAntastenObenXmal:
          case tMessaufgabe.maAntastenUntenXmal:
          case tMessaufgabe.maAntastenObenOhneStop:
          case tMessaufgabe.maAntastenUntenOhneStop:
          case tMessaufgabe.maBohrungOben:
          case tMessaufgabe.maBohrungUnten:
          case tMessaufgabe.maWelleVonUnten:
          case tMessaufgabe.maWelleVonOben:
            switch (MessaufgabeStep)
            {
              case 0:
              case 2:
              case 4:
              case 6:
              case 8:
              case 10:
              case 12:
              case 14:
              case 16:
              case 18:
              case 20:
              case 22:
              case 24:
              case 26:
              case 28:
                switch (AktMessaufgabe)
                {
                  case tMessaufgabe.maAntastenOben:
                  case tMessaufgabe.maAntastenObenXmal:
                    NextAblauf = tAblauf.abAntastenObenMitAbheben;
                    break;
                  case tMessaufgabe.maAntastenUnten:
                  case tMessaufgabe.maAntastenUntenXmal:
                    NextAblauf = tAblauf.abAntastenUntenMitAbheben;
                    break;
                  case tMessaufgabe.maAntastenObenOhneStop:
                    NextAblauf = tAblauf.abAntastenOben;
                    break;
                  case tMessaufgabe.maAntastenUntenOhneStop:
                    NextAblauf = tAblauf.abAntastenUnten;
                    break;
                  case tMessaufgabe.maBohrungOben:
                    NextAblauf = tAblauf.abBohrungObenMitAbheben;
                      break;
                  case tMessaufgabe.maBohrungUnten:
                    NextAblauf = tAblauf.abBohrungUntenMitAbheben;
                    break;
                  case tMessaufgabe.maWelleVonUnten:
                    NextAblauf = tAblauf.abWelleVonUntenMitAbheben;
                    break;
                  case tMessaufgabe.maWelleVonOben:
                    NextAblauf = tAblauf.abWelleVonObenMitAbheben;
                    break;
                }
                MessaufgabeStep++;
                break;
              case 1:
              case 3:
              case 5:
              case 7:
              case 9:
              case 11:
              case 13:
              case 15:
              case 17:
              case 19:
              case 21:
              case 23:
              case 25:
              case 27:
              case 29:
                // Odd steps wait until the sequence reports contact. A repeated task also waits
                // for the lift-off except on its last probe. It stores each probe at index step /
                // 2 and, at step 2 * KalibMwCnt - 1, reports aAntastPos[0]. For example,
                // KalibMwCnt 5 ends at step 9 after 5 probes. KalibMwCnt must not exceed 15.
                if (AblaufReady())
                {
                  if ((AktMessaufgabe == tMessaufgabe.maAntastenObenXmal)
                  || (AktMessaufgabe == tMessaufgabe.maAntastenUntenXmal))
                  {
                    if (AbhebenReady() || (MessaufgabeStep == ((D.KalibMwCnt << 1) - 1)))
                    {
                      aAntastPos[MessaufgabeStep / 2] = AntastPos;
                      if (AktMessaufgabe == tMessaufgabe.maAntastenObenXmal)
                        aAntastPos[MessaufgabeStep / 2] += D.TasterOffsetPlusDurchmesser(true, false);
                      else
                        aAntastPos[MessaufgabeStep / 2] += D.TasterOffsetPlusDurchmesser(false, false);

                      AntastPosSum += aAntastPos[MessaufgabeStep / 2];
                      if (MessaufgabeStep == ((D.KalibMwCnt << 1) - 1))
                      {
                        MessReady((int)AktMessaufgabe, aAntastPos[0]);
                        AktMessaufgabe = tMessaufgabe.maNone;
                      }
                      else 
                      {
                        MessaufgabeStep++;
                        MessaufgabeTick = Environment.TickCount;
                      }
                    }
                  }
                  else
                  {
                    // Top-side kinds add TasterOffsetPlusDurchmesser(true, false) and the others
                    // add (false, false). Continuous measuring of the plain top and bottom probes
                    // moves to the wait step 30 instead of ending.
                    if ((AktMessaufgabe == tMessaufgabe.maAntastenOben)
                    || (AktMessaufgabe == tMessaufgabe.maAntastenObenOhneStop)
                    || (AktMessaufgabe == tMessaufgabe.maBohrungOben)
                    || (AktMessaufgabe == tMessaufgabe.maWelleVonUnten)
                    )
                      MessReady((int)AktMessaufgabe, AntastPos + D.TasterOffsetPlusDurchmesser(true, false));
                    else MessReady((int)AktMessaufgabe, AntastPos + D.TasterOffsetPlusDurchmesser(false, false));
                    if (Dauermessen && ((AktMessaufgabe == tMessaufgabe.maAntastenOben) || (AktMessaufgabe == tMessaufgabe.maAntastenUnten)))
                    {
                      MessaufgabeStep = 30;
                      WaitStartTick = Environment.TickCount;
                    }
                    else AktMessaufgabe = tMessaufgabe.maNone;
                  }
                }
                break;
              // Restarts the interval while a lift-off runs and then waits the interval in seconds
              // times 1000 ms. With the motor left running, the probe sequence is set active
              // directly at step 2. Without it, the task is queued again and restarts from step 0.
              case 30:
                if (!AbhebenReady())
                {
                  WaitStartTick = Environment.TickCount;
                  Thread.Sleep(TimeSpan.FromMilliseconds(1));
                }
                if (Environment.TickCount > WaitStartTick + (D.aDauermessInterval[(int)D.DauermessInterval].s * aPosCnt))
                {
                  if (AktMessaufgabe == tMessaufgabe.maAntastenOben)
                  {
                    if (D.MotorAnlassen) AktAblauf = tAblauf.abAntastenOben;
                    else NextMessaufgabe = AktMessaufgabe;
                  }
                  else
                  {
                    if (D.MotorAnlassen) AktAblauf = tAblauf.abAntastenUnten;
                    else NextMessaufgabe = AktMessaufgabe;
                  }
                  D.WertAnzeigeOben = D.tWertAnzeigeOben.waMassstab;
                  AntastInit();
                  if (D.MotorAnlassen)
                  {
                    AblaufStep = 2;
                    MessaufgabeStep = 1;
                  }
                  else
                  {
                    AblaufStep = 1;
                    AktMessaufgabe = tMessaufgabe.maNone;
                  }
                }
                break;
            }
            break;
          case tMessaufgabe.maNut:
            switch (MessaufgabeStep)
            {
              // Groove: probes the top without a lift-off, then the bottom with one. The results
              // stay in aAntastPos[0] and [1], and 0 is reported.
              case 0:
                NextAblauf = tAblauf.abAntastenOben;
                MessaufgabeStep++;
                break;
              case 1:
                if (AblaufReady())
                {
                  aAntastPos[0] = AntastPos + D.TasterOffsetPlusDurchmesser(true, false);
                  NextAblauf = tAblauf.abAntastenUntenMitAbheben;
                  MessaufgabeStep++;
                }
                break;
              case 2:
                if (AblaufReady())
                {
                  aAntastPos[1] = AntastPos + D.TasterOffsetPlusDurchmesser(false, false);
                  MessReady((int)AktMessaufgabe, 0);
                  AktMessaufgabe = tMessaufgabe.maNone;
                }
                break;
            }
            break;
          case tMessaufgabe.maBohrungDurchm:
            switch (MessaufgabeStep)
            {
              // Bore width: sweeps the top, then the bottom with a lift-off. The results go to
              // aAntastPos[0] and [1].
              case 0:
                NextAblauf = tAblauf.abBohrungOben;
                MessaufgabeStep++;
                break;
              case 1:
                if (AblaufReady())
                {
                  aAntastPos[0] = AntastPos + D.TasterOffsetPlusDurchmesser(true, false);
                  NextAblauf = tAblauf.abBohrungUntenMitAbheben;
                  MessaufgabeStep++;
                }
                break;
              case 2:
                if (AblaufReady())
                {
                  aAntastPos[1] = AntastPos + D.TasterOffsetPlusDurchmesser(false, false);
                  MessReady((int)AktMessaufgabe, 0);
                  AktMessaufgabe = tMessaufgabe.maNone;
                }
                break;
            }
            break;
          case tMessaufgabe.maSteg:
            switch (MessaufgabeStep)
            {
              // Web: probes the top and waits for MessaufgabeStepWait to be cleared before probing
              // the bottom.
              case 0:
                NextAblauf = tAblauf.abAntastenObenMitAbheben;
                MessaufgabeStep++;
                break;
              case 1:
                if (AblaufReady())
                {
                  aAntastPos[0] = AntastPos + D.TasterOffsetPlusDurchmesser(true, false);
                  MessaufgabeStepWait = true;
                  MessaufgabeStep++;
                }
                break;
              case 2:
                if (!MessaufgabeStepWait)
                {
                  NextAblauf = tAblauf.abAntastenUntenMitAbheben;
                  MessaufgabeStep++;
                }
                break;
              case 3:
                if (AblaufReady())
                {
                  aAntastPos[1] = AntastPos + D.TasterOffsetPlusDurchmesser(false, false);
                  MessReady((int)AktMessaufgabe, 0);
                  AktMessaufgabe = tMessaufgabe.maNone;
                }
                break;
            }
            break;
          case tMessaufgabe.maWelle:
            switch (MessaufgabeStep)
            {
              // Shaft: same two-probe pattern as the web, using the shaft sweeps.
              case 0:
                NextAblauf = tAblauf.abWelleVonUntenMitAbheben;
                MessaufgabeStep++;
                break;
              case 1:
                if (AblaufReady())
                {
                  aAntastPos[0] = AntastPos + D.TasterOffsetPlusDurchmesser(true, false);
                  MessaufgabeStepWait = true;
                  MessaufgabeStep++;
                }
                break;
              case 2:
                if (!MessaufgabeStepWait)
                {
                  NextAblauf = tAblauf.abWelleVonObenMitAbheben;
                  MessaufgabeStep++;
                }
                break;
              case 3:
                if (AblaufReady())
                {
                  aAntastPos[1] = AntastPos + D.TasterOffsetPlusDurchmesser(false, false);
                  MessReady((int)AktMessaufgabe, 0);
                  AktMessaufgabe = tMessaufgabe.maNone;
                }
                break;
            }
            break;
          case tMessaufgabe.maBohrungsMittelpunkt:
            switch (MessaufgabeStep)
            {
              case 0:
                NextAblauf = tAblauf.abBohrungsMittelpunkt;
                MessaufgabeStep++;
                break;
              case 1:
                if (AblaufReady())
                {
                  MessReady((int)AktMessaufgabe, AntastPos + D.TasterOffsetPlusDurchmesser(false, true));
                  AktMessaufgabe = tMessaufgabe.maNone;
                }
                break;
            }
            break;
          // Cycles through the demo targets, with a 2 s pause after the previous run ends. The
          // index is incremented before use, so entry 1 comes first. After wrapping to 0 the pause
          // is skipped once.
          case tMessaufgabe.maDemoAblauf:
            if (AblaufReady())
            {
              if ((Environment.TickCount > AblaufTick + 2000) || (DemoZielPunktPosIdx == 0))
              {
                DemoZielPunktPosIdx++;
                if (DemoZielPunktPosIdx >= DemoZielPunktPos.Length) DemoZielPunktPosIdx = 0;
                ZielPunktPosRoh = DM.mmToRoh(DemoZielPunktPos[DemoZielPunktPosIdx]);
                ZielPunktGeschw = D.AntastGeschwindigkeit(DemoZielPunktAntastGeschw[DemoZielPunktPosIdx]); 
                InitAntastCtrl(D.aMwRate[(int)D.MwRateMessen].Rate * 3, DM.mmToRoh(1));
                NextAblauf = tAblauf.abZielPunkt;
              }
            }
            break;
          // Alternates between two targets with 500 ms between runs. For example, speed 40 and
          // Mess_mm 100 give an upward target of 100 - 4 = 96 mm and a downward target of 5 mm.
          case tMessaufgabe.maDauerlauf:
            if (AblaufReady())
            {
              if (Environment.TickCount > AblaufTick + 500)
              {
                if (DauerlaufAufwärts)
                {
                  D.PostMessage(App.AppWindowHandle, WM_DauerlaufFahrt_Ready, 0, 0);
                  ZielPunktPosRoh = DM.mmToRoh(D.aArticleNo[(int)D.ArticleNo].Mess_mm - (D.aGeschw[(int)D.DauerlaufGeschw].Geschw/10.0));
                }
                else
                {
                  ZielPunktPosRoh = DM.mmToRoh(D.aGeschw[(int)D.DauerlaufGeschw].Geschw/8.0);
                }
                DauerlaufAufwärts = !DauerlaufAufwärts;
                ZielPunktGeschw = (byte)D.aGeschw[(int)D.DauerlaufGeschw].Geschw;
                InitAntastCtrl(D.aMwRate[(int)D.MwRateMessen].Rate * 3, DM.mmToRoh(1));
                NextAblauf = tAblauf.abZielPunkt;
              }
            }
            break;
          // Runs to the target and stalls if the position stays within 1 mm for Rate * 3 samples.
          // When done, it notifies the window and answers over serial under remote control.
          case tMessaufgabe.maZielPunkt:
            switch (MessaufgabeStep)
            {
              case 0:
                D.WertAnzeigeOben = D.tWertAnzeigeOben.waMassstab;
                NextAblauf = tAblauf.abZielPunkt;
                InitAntastCtrl(D.aMwRate[(int)D.MwRateMessen].Rate * 3, DM.mmToRoh(1));
                MessaufgabeStep++;
                break;
              case 1:
                if (AblaufReady())
                {
                  D.PostMessage(App.AppWindowHandle, WM_Zielpunkt_Ready, 0, 0);
                  if (Fernsteuerung)
                  {
                    if (AblaufError > 0) DataSend.ComPort.Write("ERR3\r");
                    else DataSend.ComPort.Write("POS\r");
                    Fernsteuerung = false;
                  }
                  AktMessaufgabe = tMessaufgabe.maNone;
                }
                break;
            }
            break;
        }

        // selbstständige Ablauffolge
        if ((AktAblauf == tAblauf.abNone) && (NextAblauf != tAblauf.abNone))
        {
          // The new sequence gets a fresh AblaufTick for its timeouts and start detection, and the
          // screen saver and auto-off are reset.
          AblaufTick = Environment.TickCount;
          AblaufStep = 0;
          AktAblauf = NextAblauf;
          NextAblauf = tAblauf.abNone;
          D.ResetScreenSaveAndAutoOff();
        }
        switch (AktAblauf)
        {
          case tAblauf.abAntastenOben:
          case tAblauf.abAntastenUnten:
          case tAblauf.abAntastenObenMitAbheben:
          case tAblauf.abAntastenUntenMitAbheben:
          case tAblauf.abBohrungOben:
          case tAblauf.abBohrungUnten:
          case tAblauf.abWelleVonUnten:
          case tAblauf.abWelleVonOben:
          case tAblauf.abBohrungObenMitAbheben:
          case tAblauf.abBohrungUntenMitAbheben:
          case tAblauf.abWelleVonUntenMitAbheben:
          case tAblauf.abWelleVonObenMitAbheben:
            // In demo mode, probing sequences send no commands and simply end after 5 s.
            if (D.Demo)
            {
              if (Environment.TickCount > AblaufTick + 5000)
              {
                AktAblauf = tAblauf.abNone;
              }
            }
            else
            {
              switch (AblaufStep)
              {
                // Sets the measuring rate except between probes of a repeated task. There only the
                // first probe, with MessaufgabeStep 1 at that point, sets it.
                case 0:
                  if (((AktMessaufgabe != tMessaufgabe.maAntastenObenXmal)
                  && (AktMessaufgabe != tMessaufgabe.maAntastenUntenXmal))
                  || (MessaufgabeStep == 1))
                  {
                    DM.AddNextParamAction(DM.tAction.aMeasure, new byte[1] { D.aMwRate[(int)D.MwRateMessen].Rate }, 1);
                  }
                  LastPos = AktPos;
                  switch (AktAblauf)
                  {
                    case tAblauf.abAntastenOben:
                    case tAblauf.abAntastenObenMitAbheben:
                      DM.AddNextParamAction(DM.tAction.aDriveUp, new byte[1] { D.AntastGeschwindigkeit(D.AntastGeschw) }, 1);
                      break;
                    case tAblauf.abBohrungOben:
                    case tAblauf.abWelleVonUnten:              
                    case tAblauf.abBohrungObenMitAbheben:
                    case tAblauf.abWelleVonUntenMitAbheben:
                      DM.AddNextParamAction(DM.tAction.aDriveUp, new byte[1] { D.AntastGeschwindigkeit(D.AntastGeschw) }, 1);
                      // Bore and shaft sweeps also set the direction flag that DM_NewVal tracks
                      // while idle.
                      FährtAufwärts = true;
                      break; 
                    case tAblauf.abAntastenUnten:
                    case tAblauf.abAntastenUntenMitAbheben:
                      DM.AddNextParamAction(DM.tAction.aDriveDown, new byte[1] { D.AntastGeschwindigkeit(D.AntastGeschw) }, 1);
                      break;
                    case tAblauf.abBohrungUnten:
                    case tAblauf.abWelleVonOben:
                    case tAblauf.abBohrungUntenMitAbheben:
                    case tAblauf.abWelleVonObenMitAbheben:
                      DM.AddNextParamAction(DM.tAction.aDriveDown, new byte[1] { D.AntastGeschwindigkeit(D.AntastGeschw) }, 1);
                      FährtAufwärts = false;
                      break;
                  }
                  AblaufStep++;
                  break;
              }
            }
            break;
          case tAblauf.abBohrungsMittelpunkt:
            switch (AblaufStep)
            {
              case 0:
                // Switches to the measuring rate and resets the averages. Step 1 then waits while
                // DM_NewVal collects its samples.
                DM.AddNextParamAction(DM.tAction.aMeasure, new byte[1] { D.aMwRate[(int)D.MwRateMessen].Rate }, 1);
                AntastInit();
                AblaufStep++;
                break;
              case 1:
                break;
            }
            break;
          case tAblauf.abZielPunkt:
            switch (AblaufStep)
            {
              case 0:
                // Picks the direction from the current position and drives at ZielPunktGeschw. The
                // stop check runs in DM_NewVal.
                ZielPunktAufwärts = (AktPos < ZielPunktPosRoh);
                DM.AddNextParamAction(DM.tAction.aMeasure, new byte[1] { D.aMwRate[(int)D.MwRateMessen].Rate }, 1);
                if (ZielPunktAufwärts)
                  DM.AddNextParamAction(DM.tAction.aDriveUp, new byte[1] { ZielPunktGeschw }, 1);
                else DM.AddNextParamAction(DM.tAction.aDriveDown, new byte[1] { ZielPunktGeschw }, 1);
                AblaufStep++;
                break;
            }
            break;
          case tAblauf.abAbhebenOben:
          case tAblauf.abAbhebenUnten:
            if (D.Demo)
            {
              if (Environment.TickCount > AblaufTick + 500)
              {
                AktAblauf = tAblauf.abNone;
              }
            }
            else
            {
              switch (AblaufStep)
              {
                // Drives opposite to the contact side at the lift speed. DM_NewVal ends the lift
                // at the configured distance.
                case 0:
                  DM.AddNextParamAction(DM.tAction.aMeasure, new byte[1] { D.aMwRate[(int)D.MwRateMessen].Rate }, 1);
                  LastPos = AktPos;
                  if (AktAblauf == tAblauf.abAbhebenOben)
                    DM.AddNextParamAction(DM.tAction.aDriveDown, new byte[1] { D.AbhebeGeschwindigkeit() }, 1);
                  else DM.AddNextParamAction(DM.tAction.aDriveUp, new byte[1] { D.AbhebeGeschwindigkeit() }, 1);
                  AblaufStep++;
                  break;
              }
            }
            break;
        }
      }
    }
    /// <summary>
    /// Advances the step and resets the averages when two consecutive samples differ by more than
    /// StartDelta, or once 1000 ms have passed since AblaufTick. For example, a jump from 5000 to
    /// 5150 advances at once, while a slow start advances by timeout.
    /// </summary>
    public static bool NextStepIfAntastStarted()
    {
      if ((Math.Abs(AktPos - LastPos) > StartDelta) || (Environment.TickCount > AblaufTick + aPosCnt))
      {
        AblaufStep++;
        AntastInit();
        return true;
      }
      else return false;
    }
    /// <summary>
    /// Restarts AblaufTick and clears both the running average and the steadiness ring. The window
    /// length and spread set by InitAntastCtrl stay as they are.
    /// </summary>
    public static void AntastInit()
    {
      AblaufTick = Environment.TickCount;
      aMiwIdx = 0;
      MiwSum = 0;
      for (int i = 0; i < (D.aMiwMwCnt[(int)D.MiwMwCnt].MiwMwCnt); i++) aMiw[i] = 0;
      aAktPosIdx = -1;
      aAktPosCnt = 0;
    }
    #endregion
  }
}
