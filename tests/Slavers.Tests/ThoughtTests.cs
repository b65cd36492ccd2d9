/*
 * Checks the mood thoughts and traits the mod assigns: labour thoughts from work jobs, the Toiled
 * alert, the timed letters, Slave and Slaver traits set on the thought interval, and thoughts
 * about enslaved slavers, human leather and sold prisoners. Labour starts a job directly and ticks
 * until it ends, so each call is one finished piece of work. Count and HasTrait read thoughts and
 * traits by def name, and most checks wait whole 250-tick intervals.
 */
using System.Linq;
using RimWorld;
using Slavers.Other;
using Verse;
using Verse.AI;
using Xunit;

namespace Slavers.Tests
{
	public class ThoughtTests
	{
		static int Count(Pawn p, string def) { return p.needs.mood.thoughts.ThoughtsOfDef(ThoughtDef.Named(def)).Count(); }
		static bool HasTrait(Pawn p, string def) { return p.story.traits.HasTrait(TraitDef.Named(def)); }

		static void Labour(Pawn p, string jobDef, Thing target)
		{
			p.jobs.StartJob(new Job(DefDatabase<JobDef>.GetNamed(jobDef), target));
			World.TickUntil(() => p.CurJob == null);
		}

		[Fact]
		public void LabourGivesLaboredAndLaterToiled()
		{
			World.New();
			Pawn p = World.Colonist(5, 5);
			Thing rock = World.Spawn("Wall", 9, 5);
			foreach (string job in new[] { "FinishFrame", "DoBill", "Mine", "CutPlant", "Harvest" })
				Labour(p, job, rock);
			// Five different work jobs add one Labored each, and Sow adds a sixth.
			Assert.Equal(5, Count(p, "Labored"));
			Labour(p, "Sow", rock);
			Assert.Equal(6, Count(p, "Labored"));
			// At tick 576000 a finished Mine gives Toiled, and 250 ticks later no Labored is left.
			Find.TickManager.ticksGameInt = 576000;
			Labour(p, "Mine", rock);
			Assert.Equal(1, Count(p, "Toiled"));
			World.Tick(250);
			Assert.Equal(0, Count(p, "Labored"));
		}

		[Fact]
		public void ToiledAlertNamesFreeNonSlaveColonistsAfterARebuild()
		{
			World.New();
			Pawn slave = World.Slave(4, 4);
			slave.needs.mood.thoughts.TryGainThought(ThoughtDef.Named("Toiled"));
			Alert alert = Find.AlertsReadout.AllAlerts.OfType<Alert_Toiled>().Single();
			// The slave's Toiled does not make the alert active.
			World.Tick(1);
			Assert.False(alert.Report.active);
			Pawn p = World.Colonist(5, 5);
			p.needs.mood.thoughts.TryGainThought(ThoughtDef.Named("Toiled"));
			World.Tick(599);
			// 599 ticks after the colonist gains Toiled the readout still lacks the alert; two
			// ticks later it names that colonist, once the periodic rebuild has run.
			Assert.False(Find.AlertsReadout.activeAlerts.ContainsKey(alert));
			World.Tick(2);
			Assert.Equal(p, Find.AlertsReadout.activeAlerts[alert].culprit);
		}

		[Fact]
		public void LettersComeAtTheStartBeforeWagesAndAtTwoMonths()
		{
			World.New();
			World.Tick(1);
			Assert.StartsWith("Due to your situation", Find.LetterStack.letters.Single().text);
			Find.TickManager.ticksGameInt = 530000;
			// The wages letter arrives somewhere between tick 530000 and tick 542000.
			World.Tick(12000);
			Assert.StartsWith("The colonists have been grumbling", Find.LetterStack.letters.Last().text);
			Find.TickManager.ticksGameInt = 575000;
			// The two-month letter arrives between 575000 and 587000. The 24000 ticks that follow
			// bring no fourth letter, and the map component is marked done.
			World.Tick(12000);
			Assert.StartsWith("Two months have passed", Find.LetterStack.letters.Last().text);
			World.Tick(24000);
			Assert.Equal(3, Find.LetterStack.letters.Count);
			Assert.True(Find.Map.components.OfType<MapComponent_LaborThoughtsMessage>().Single().done);
		}

		[Fact]
		public void ThoughtIntervalSetsSlaveAndSlaverTraits()
		{
			World.New();
			Pawn slave = World.Slave(4, 4), colonist = World.Colonist(5, 5), prisoner = World.Prisoner(6, 6);
			colonist.story.traits.GainTrait(new Trait(TraitDef.Named("Slave")));
			prisoner.story.traits.GainTrait(new Trait(TraitDef.Named("Slaver")));
			prisoner.story.traits.GainTrait(new Trait(TraitDef.Named("Slave")));
			// One 250-tick interval gives the slave Slave, turns the colonist's Slave into Slaver,
			// and leaves the prisoner with no traits at all.
			World.Tick(250);
			Assert.True(HasTrait(slave, "Slave"));
			Assert.True(HasTrait(colonist, "Slaver"));
			Assert.False(HasTrait(colonist, "Slave"));
			Assert.Empty(prisoner.story.traits.allTraits);
		}

		[Fact]
		public void EnslavedSlaversUpsetTheColonists()
		{
			World.New();
			Pawn slave = World.Slave(4, 4), colonist = World.Colonist(5, 5);
			World.Tick(250);
			Assert.True(World.HasThought(slave, "Enslaved"));
			Assert.False(World.HasThought(colonist, "ColonistEnslaved"));
			slave.story.traits.GainTrait(new Trait(TraitDef.Named("Slaver")));
			World.Tick(250);
			// ColonistEnslaved reaches colonists only once the slave has the Slaver trait, and
			// never reaches the slave itself.
			Assert.True(World.HasThought(colonist, "ColonistEnslaved"));
			Assert.False(World.HasThought(slave, "ColonistEnslaved"));
		}

		[Fact]
		public void HumanLeatherPleasesSlaversAndUpsetsOthersButNotPsychopaths()
		{
			World.New();
			Pawn slaver = World.Colonist(4, 4), other = World.Prisoner(5, 5), psychopath = World.Prisoner(6, 6);
			psychopath.story.traits.GainTrait(new Trait(TraitDef.Named("Psychopath")));
			foreach (Pawn p in new[] { slaver, other, psychopath })
				p.apparel.Wear((Apparel)ThingMaker.MakeThing(ThingDef.Named("Apparel_Pants"), ThingDef.Named("Human_Leather")));
			World.Tick(500);
			Assert.True(World.HasThought(slaver, "WearingHumanLeatherSlaver"));
			Assert.False(World.HasThought(slaver, "WearingHumanLeatherOther"));
			Assert.True(World.HasThought(other, "WearingHumanLeatherOther"));
			// The psychopath gets no thought from human leather whose def name starts with
			// WearingHumanLeather.
			Assert.DoesNotContain(psychopath.needs.mood.thoughts.DistinctThoughtDefs, d => d.defName.StartsWith("WearingHumanLeather"));
		}

		[Fact]
		public void KnowPrisonerSoldBranchesByTraitAndNeverArisesInTheInterval()
		{
			World.New();
			Pawn other = World.Colonist(4, 4);
			ThoughtDef sold = ThoughtDef.Named("KnowPrisonerSold");
			other.needs.mood.thoughts.TryGainThought(sold);
			// A colonist that has not yet had an interval gains the base thought together with
			// KnowPrisonerSoldOther.
			Assert.Equal(1, Count(other, "KnowPrisonerSoldOther"));
			Assert.Equal(1, Count(other, "KnowPrisonerSold"));
			Pawn slaver = World.Colonist(5, 5), psychopath = World.Prisoner(6, 6);
			psychopath.story.traits.GainTrait(new Trait(TraitDef.Named("Psychopath")));
			World.Tick(250);
			// The interval never adds KnowPrisonerSold by itself.
			Assert.Equal(0, Count(slaver, "KnowPrisonerSold"));
			slaver.needs.mood.thoughts.TryGainThought(sold);
			psychopath.needs.mood.thoughts.TryGainThought(sold);
			// After an interval the same thought becomes only KnowPrisonerSoldSlaver, and the base
			// thought is not kept; the psychopath gets nothing.
			Assert.Equal(new[] { "KnowPrisonerSoldSlaver" }, slaver.needs.mood.thoughts.thoughts.Where(t => t.def.defName.StartsWith("KnowPrisoner")).Select(t => t.def.defName));
			Assert.DoesNotContain(psychopath.needs.mood.thoughts.thoughts, t => t.def.defName.StartsWith("KnowPrisoner"));
		}
	}
}
