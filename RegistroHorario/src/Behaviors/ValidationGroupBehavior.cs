using System.Collections.Generic;
using Microsoft.Maui.Controls;

namespace RegistroHorario.Behaviors
{
    /// <summary>
    /// Holds the ValidationBehaviors that name it as their Group. Update validates them all, so every
    /// failing field shows its error, and the group is valid only when all of them pass.
    /// </summary>
    public class ValidationGroupBehavior : Behavior<View>
    {
        readonly List<ValidationBehavior> validationBehaviors = new List<ValidationBehavior>();

        public bool IsValid { get; private set; } = true;

        public void Add(ValidationBehavior validationBehavior) => validationBehaviors.Add(validationBehavior);

        public void Remove(ValidationBehavior validationBehavior) => validationBehaviors.Remove(validationBehavior);

        public void Update()
        {
            bool isValid = true;
            foreach (var validationBehavior in validationBehaviors)
                isValid = validationBehavior.Validate() && isValid;
            IsValid = isValid;
        }
    }
}
