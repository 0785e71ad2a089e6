/*
 * Shows and hides a validation message as a small red Label placed directly after the validated
 * view in its StackLayout. The label is tied to its view by storing the view's Id string in its
 * StyleId. ShowError reuses a matching label rather than adding a second one, and RemoveError only
 * hides it, leaving it in place for later reuse.
 */
using System;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using RegistroHorario.Validators.Contracts;

namespace RegistroHorario.Validators.Implementations
{
    public class BasicErrorStyle : IErrorStyle
    {
        public void ShowError(View view, string message)
        {
            // Precondition for both methods: the view's direct parent is a StackLayout.
            var parent = view.Parent as StackLayout;
            var index = parent.Children.IndexOf(view);
            if (index + 1 < parent.Children.Count)
            {
                var maybeLabel = (View)parent.Children[index + 1];
                var viewIdInString = view.Id.ToString();
                // Only the child right after the view is checked. A match means an earlier
                // ShowError created it, so it gets the new text and is shown again.
                if (maybeLabel.StyleId == viewIdInString)
                {
                    (maybeLabel as Label).Text = message;
                    (maybeLabel as Label).IsVisible = true;
                    return;
                }
            }

            parent.Children.Insert(index + 1, new Label()
            {
                Text = message, FontSize = 10, StyleId = view.Id.ToString(), TextColor = Colors.Red
            });
        }

        public void RemoveError(View view)
        {
            var parent = view.Parent as StackLayout;
            var index = parent.Children.IndexOf(view);
            if (index + 1 < parent.Children.Count)
            {
                var maybeLabel = (View)parent.Children[index + 1];
                var viewIdInString = view.Id.ToString();
                if (maybeLabel.StyleId == viewIdInString)
                {
                    maybeLabel.IsVisible = false;
                }
            }
        }
    }
}
