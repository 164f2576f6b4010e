/*
 * Holds one gymnast's entry details and per-skill deductions as observable properties, and turns
 * those deductions into running totals. Deductions are whole tenths, and -1 marks a slot not yet
 * scored. Recalculate reads them by discipline and replaces Totals, and NextDeduction searches for
 * an unscored slot. The constructor calls ClearScores, so both arrays exist before any other
 * method runs.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace T_Judge;

public partial class Scores : ObservableObject    // Class  SCORES
{
   [ObservableProperty] private bool hasConcurrent;
   [ObservableProperty] private bool hasNumSkills;
   [ObservableProperty] private bool hasLabels;
   [ObservableProperty] private int dMTOneSkill;
   [ObservableProperty] private string version;
   [ObservableProperty] private string competition;
   [ObservableProperty] private string venue;
   [ObservableProperty] private string theDate;
   [ObservableProperty] private string gymnastLabel;
   [ObservableProperty] private string gymnastName;
   [ObservableProperty] private string clubName;
   [ObservableProperty] private string className;
   [ObservableProperty] private string grade;
   [ObservableProperty] private string gender;
   [ObservableProperty] private string ageGroup;
   [ObservableProperty] private string scoreStatus;
   [ObservableProperty] private string discipline;
   [ObservableProperty] private string totalScoreText;
   [ObservableProperty] private int numSkills;
   [ObservableProperty] private int[] deductions;
   [ObservableProperty] private double[] totals;
   [ObservableProperty] private int round;
   [ObservableProperty] private int gymnastID;

   public Scores()
   {
       Version = "";
       HasConcurrent = false;
       HasNumSkills = false;
       HasLabels = false;
       DMTOneSkill = 8;
       Competition = "";
       Venue = "";
       TheDate = "";
       GymnastName = " ";
       GymnastLabel = " ";
       ClubName = " ";
       ClassName = " ";
       Grade = " ";
       Gender = " ";
       AgeGroup = " ";
       Discipline = "TRI";
       NumSkills = 10;
       ScoreStatus = "NoConnection";
       Round = 1;
       GymnastID = 0;
       ClearScores();
   }

   public void ClearScores()
   {
       // Twelve slots: 0 to 9 are skills, 10 is a further deduction taken off the running total,
       // and 11 starts at 0 and is not read here.
       Deductions = [-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,0];
       // Eleven running totals, and index 10 holds the final score.
       Totals = new double[11];	
   }

   public void ClearEntrant()
   {
       GymnastName = " ";
	   GymnastLabel = " ";
	   ClubName = " ";
	   ClassName = " ";
	   Grade = " ";
	   Gender = " ";  
       AgeGroup = " ";
	   Discipline = "TRI";
	   GymnastID = 0;
	   ClearScores();
   }

   public bool Recalculate()
   {
       // update Totals[] after each dedn is changed
       // scores are in negative tenths
       double[] t = new double[11];
       if (Discipline == "DMT")
       {
		   if (Deductions[0] < 0) {
			   t[0] = 0.0;
         }
         else {
			    // With DMTOneSkill 8 and a deduction of 5, the first skill gives 7.5.
			    t[0] = DMTOneSkill - Deductions[0] / 10.0;  
         }
         if (Deductions[1] < 0) {
			   t[1] = t[0];
         }
         else {
            // The second skill adds the rest of 10: 7.5 + 2 - 0.3 = 9.2 for a deduction of 3.
            t[1] = t[0] + 10.0 - DMTOneSkill - Deductions[1] / 10.0;
         }
         if (Deductions[10] < 0) {
            t[10] = t[1];
         } else {
            t[10] = t[1] - Deductions[10] / 10.0; 
         }
       }  
       else
       {
		 if (Deductions[0] < 0) {
			   t[0] = 0.0;
         }
         else {
			   // With NumSkills 10 and a deduction of 4, t[0] is 0.6, and each later scored skill
			   // adds 1 minus its deduction, so ten clean skills total 10.0.
			   t[0] = 11.0 - NumSkills - Deductions[0] / 10.0;  
         }
        for (int i = 1; i < 10; i++){
                   if (Deductions[i] < 0) {
                        // An unscored skill carries the previous total forward.
                        t[i] = t[i - 1];
                   }
                   else {
                        t[i] = t[i - 1] + 1.0 - Deductions[i] / 10.0;
                   }
                }
                if (Deductions[10] < 0) {
                   t[10] = t[9];
                } else {
                   t[10] = t[9] - Deductions[10] / 10.0; 
                }
        }  
		// Only the final total is floored at zero, and earlier entries may stay negative.
		if (t[10] < 0.0) {
			t[10] = 0.0;
        }
        Totals = t;
    return true;
    }

 

public int NextDeduction()
{ 
	// return next blank score, 2 to 11, offset by 1
	int max = 11;
	if (Discipline == "DMT") {
		max = 2;
	}
   if (Discipline == "TUM") {
      max = 8;
   }
    // Scans from index 1 and returns one less, so a blank Deductions[1] gives 0, and 11 comes back
    // when no blank is found below max.
    for (int i = 1; i < max; i++) {
	   if (Deductions[i] < 0) {
	  	  return i - 1;
      }
    }
    return 11; 
}


}
