// Pointer resizing for NeoSplitter: follows the pointer from pointerdown until release and reports
// the primary pane size, clamped to [min, max], through UpdatePrimarySize.
let active = null;

export function startResize(dotNetRef, orientation, startX, startY, startSize, min, max) {
    dispose();
    const vertical = orientation === 'vertical';
    let last = startSize;
    const move = e => {
        const delta = vertical ? e.clientY - startY : e.clientX - startX;
        const size = Math.min(max, Math.max(min, startSize + delta));
        if (size === last) return;
        last = size;
        dotNetRef.invokeMethodAsync('UpdatePrimarySize', size);
    };
    const up = () => dispose();
    document.addEventListener('pointermove', move);
    document.addEventListener('pointerup', up);
    document.addEventListener('pointercancel', up);
    active = { move, up };
}

export function dispose() {
    if (!active) return;
    document.removeEventListener('pointermove', active.move);
    document.removeEventListener('pointerup', active.up);
    document.removeEventListener('pointercancel', active.up);
    active = null;
}
