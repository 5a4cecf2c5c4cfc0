// SolleVo.UiKit.Blazor: drag resize of NeoContextPane. Reports the new width through
// UpdateWidth(width) while dragging and EndResize() on release; the component clamps the width.

function pointerX(event) {
    return event.touches && event.touches.length ? event.touches[0].clientX : event.clientX;
}

export const NeoContextPane = {
    /**
     * Starts a drag at clientX from startWidth. side is "left" (grip on the right edge, dragging
     * right widens) or "right" (grip on the left edge, dragging left widens). elementId is unused.
     */
    startResize(dotNetRef, elementId, clientX, startWidth, side) {
        let frame = 0;
        let width = startWidth;
        const previousUserSelect = document.body.style.userSelect;
        document.body.style.userSelect = 'none';

        const onMove = event => {
            const delta = pointerX(event) - clientX;
            width = side === 'right' ? startWidth - delta : startWidth + delta;
            if (event.cancelable) event.preventDefault();
            if (!frame) {
                frame = requestAnimationFrame(() => {
                    frame = 0;
                    dotNetRef.invokeMethodAsync('UpdateWidth', width).catch(() => { });
                });
            }
        };

        const onEnd = () => {
            document.removeEventListener('mousemove', onMove);
            document.removeEventListener('touchmove', onMove);
            document.removeEventListener('mouseup', onEnd);
            document.removeEventListener('touchend', onEnd);
            document.removeEventListener('touchcancel', onEnd);
            if (frame) cancelAnimationFrame(frame);
            document.body.style.userSelect = previousUserSelect;
            dotNetRef.invokeMethodAsync('UpdateWidth', width)
                .then(() => dotNetRef.invokeMethodAsync('EndResize'))
                .catch(() => { });
        };

        document.addEventListener('mousemove', onMove);
        document.addEventListener('touchmove', onMove, { passive: false });
        document.addEventListener('mouseup', onEnd);
        document.addEventListener('touchend', onEnd);
        document.addEventListener('touchcancel', onEnd);
    }
};
