/*
 * Sends a pawn to an ATM building and pays it out of that ATM. The toils run in order: reserve the
 * ATM, walk to its interaction cell, wait 300 ticks, ask the ATM to dispense the amount
 * PayCalculator computes for the pawn, then stamp the pawn's wage comp with the current tick. If
 * the ATM reports no money, the job ends as incompletable, so the last-paid tick stays unchanged.
 */
using System.Collections.Generic;
using Verse;
using Verse.AI;

namespace Slavers
{
internal class JobDriver_GetPay : JobDriver
{
    public const TargetIndex ATMachineInd = TargetIndex.A;

    public JobDriver_GetPay(Pawn pawn) : base(pawn)
    {
    }

    protected override IEnumerable<Toil> MakeNewToils()
    {
        this.FailOnDestroyedOrForbidden(TargetIndex.A);
        this.FailOnBurningImmobile(TargetIndex.A);

        Toil reserve = Toils_Reserve.Reserve(TargetIndex.A, ReservationType.Use);

        //Go to ATM:

        //reserve space
        yield return reserve;

        yield return Toils_Goto.GotoThing(TargetIndex.A, PathMode.InteractionCell);

        //wait for five seconds
        yield return Toils_General.Wait(300);

        //Interact With ATM
        Toil takeMoneyFromDispenser = new Toil();

        takeMoneyFromDispenser.initAction = delegate
        {
            Building_ATM theATM = (Building_ATM)takeMoneyFromDispenser.actor.CurJob.GetTarget(TargetIndex.A).Thing;

            // The boolean from DispenseMoney is taken as whether the ATM had money to give.
            bool atmHadMoney = theATM.DispenseMoney(PayCalculator.CalculatePay(takeMoneyFromDispenser.actor));

            if (!atmHadMoney)
            {
                takeMoneyFromDispenser.actor.jobs.EndCurrentJob(JobCondition.Incompletable);
            }

        };
        takeMoneyFromDispenser.defaultCompleteMode = ToilCompleteMode.Instant;

        yield return takeMoneyFromDispenser;

        Toil setLastPayTick = new Toil();

        // This toil only runs if the dispense toil did not end the job, so a failed payout is
        // never recorded as a payday.
        setLastPayTick.initAction = delegate { this.UpdateLastPayTime(); };
        setLastPayTick.defaultCompleteMode = ToilCompleteMode.Instant;

        yield return setLastPayTick;
    }

    private void UpdateLastPayTime()
    {
        this.pawn.GetComp<CompExpectsWages>().lastPaidTick = Find.TickManager.TicksGame;
    }
}
}
