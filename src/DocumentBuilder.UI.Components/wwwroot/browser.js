// Copies a merge-field button's data-copy-value (e.g. "[[FirstName]]") to the clipboard when it is clicked.
export function addClickListenerToMergeFields() {
    document.querySelectorAll("[data-copy-value]").forEach(button => {
        if (button.dataset.copyListener) return;
        button.dataset.copyListener = "true";
        button.addEventListener("click", () => navigator.clipboard.writeText(button.dataset.copyValue));
    });
}
