using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNex
{
	/// <summary>
	/// The theme ("mean") machine: asks the activity's questions one at a time and lets the player
	/// pick an answer piece. Each answer leads to its next question. A question's reward is granted
	/// the first time it is reached (claimed rewards are kept in the user data); a dead end goes
	/// back to the start question and the machine end completes the activity.
	/// </summary>
	public class ThemeMachineController : UIGamePanel
	{
		[SerializeField] UILabel questionLabel;
		[SerializeField] ThemeMachineChoiceController choicePrefab;
		[SerializeField] GameObject choiceParent;
		[SerializeField] float gapBetweenChoices = -120f;
		[SerializeField] float timeBetweenQuestions = 1.5f;

		private ActivityData activity;
		private ThemeMachine machine;
		private List<ThemeMachineChoiceController> choiceControllers = new List<ThemeMachineChoiceController>();
		private bool choosing;

		public ThemeMachineQuestion CurrentQuestion { get; private set; }

		public void ShowMachine(ActivityData activity)
		{
			ThemeMachineDefinition definition = activity != null ? activity.ActivityDefinition as ThemeMachineDefinition : null;
			if(definition == null || definition.themeData == null) return;

			this.activity = activity;
			machine = definition.themeData;
			ShowQuestion(machine.startQuestion);
		}

		public void SelectChoice(ThemeMachineChoice choice, ThemeMachineChoiceController picked)
		{
			if(choosing || choice == null) return;
			choosing = true;

			// The other pieces leave; the picked one stays until the next question comes in.
			foreach(ThemeMachineChoiceController c in choiceControllers)
			{
				if(c != picked) c.Hide();
			}

			StartCoroutine(GoToQuestionCoroutine(FindQuestion(choice.nextQuestionId), picked));
		}

		private IEnumerator GoToQuestionCoroutine(ThemeMachineQuestion next, ThemeMachineChoiceController picked)
		{
			yield return new WaitForSeconds(timeBetweenQuestions);
			if(picked) picked.Hide();
			ShowQuestion(next);
		}

		private ThemeMachineQuestion FindQuestion(int id)
		{
			if(machine.startQuestion != null && machine.startQuestion.id == id) return machine.startQuestion;
			return machine.questions.Find(q => q.id == id);
		}

		private void ShowQuestion(ThemeMachineQuestion question)
		{
			choiceControllers.Clear();
			choosing = false;

			// A choice leading nowhere counts as a dead end.
			if(question == null) question = machine.startQuestion;
			CurrentQuestion = question;

			if(questionLabel != null) questionLabel.text = question.text;
			GrantReward(question);

			switch(question.questionType)
			{
			case ThemeMachineQuestion.QuestionType.MachineEnd:
				if(LearningMachineController.Instance != null) LearningMachineController.Instance.CompleteCurrentActivity();
				Hide();
				return;
			case ThemeMachineQuestion.QuestionType.DeadEnd:
				StartCoroutine(GoToQuestionCoroutine(machine.startQuestion, null));
				return;
			case ThemeMachineQuestion.QuestionType.Feedback:
				StartCoroutine(GoToQuestionCoroutine(FindQuestion(question.nextQuestionId), null));
				return;
			}

			for(int i = 0; i < question.choices.Count; i++)
			{
				GameObject go = NGUITools.AddChild(choiceParent, choicePrefab.gameObject);
				go.name = "Choice" + i;
				go.transform.localPosition = new Vector3(0f, i * gapBetweenChoices, 0f);
				ThemeMachineChoiceController c = go.GetComponent<ThemeMachineChoiceController>();
				c.Initialise(this, question.choices[i]);
				choiceControllers.Add(c);
			}
		}

		private void GrantReward(ThemeMachineQuestion question)
		{
			UserThemeMachineData userData = activity.UserActivity as UserThemeMachineData;
			if(question.rewardType == ThemeMachineQuestion.RewardType.None || userData == null || userData.RewardQuestionIds.Contains(question.id))
			{
				return;
			}

			string key = question.rewardType == ThemeMachineQuestion.RewardType.RP ? Item.ItemManager.RP_KEY
				: question.rewardType == ThemeMachineQuestion.RewardType.Aether ? Item.ItemManager.AETHER_KEY : question.rewardItemKey;
			int amount = question.rewardType == ThemeMachineQuestion.RewardType.Item ? 1 : question.rewardRpOrAetherAmount;

			Item.ItemManager.Instance.AddPackage(new Item.Package(new Item.PackageItem[] { new Item.PackageItem(key, amount) }));
			userData.AddRewardClaimed(question.id);
			TAExtensionRequestUtility.UpdateRAUserActivity(Singleton<GameCore>.Instance.SmartFox, null, userData);
		}
	}
}
