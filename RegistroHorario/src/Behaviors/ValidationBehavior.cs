/*
 * Validation for one field: Validate reads the named property from the attached view by
 * reflection, runs the validators in order, and shows or clears the error through BasicErrorStyle.
 * Attaching registers the behavior with its Group, so the group can run all the fields together.
 */
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using RegistroHorario.Validators.Contracts;
using RegistroHorario.Validators.Implementations;

namespace RegistroHorario.Behaviors
{
    /// <summary>
    /// Checks the attached view's property named by PropertyName with every validator and shows the first
    /// failing validator's Message under the view. A hidden view is not validated.
    /// </summary>
    public class ValidationBehavior : Behavior<View>
    {
        View view;
        readonly IErrorStyle errorStyle = new BasicErrorStyle();

        public ValidationGroupBehavior Group { get; set; }

        public string PropertyName { get; set; }

        public IList<IValidator> Validators { get; } = new List<IValidator>();

        public bool Validate()
        {
            // Null when PropertyName names no public property or its value is null; the validators
            // then receive null.
            string value = view.GetType().GetProperty(PropertyName)?.GetValue(view)?.ToString();
            foreach (var validator in Validators)
            {
                if (view.IsVisible && !validator.Check(value))
                {
                    errorStyle.ShowError(view, validator.Message);
                    return false;
                }
            }
            errorStyle.RemoveError(view);
            return true;
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            view = bindable;
            // Group is read only here, so a Group assigned after attaching never holds this
            // behavior.
            Group?.Add(this);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            Group?.Remove(this);
            view = null;
            base.OnDetachingFrom(bindable);
        }
    }
}
