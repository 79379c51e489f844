/* Stand-in for the native messaging library "gaim" that IMHelper calls through P/Invoke (the
 * adapter_* entry points), built as libgaim.so beside IMHelper.exe. It holds one network in memory
 * for the life of the process: the accounts connected here, by protocol id and user name, and each
 * user's buddy list, presence, icon and the messages kept for it while it was offline. Callbacks
 * run on the thread that made the call, after the state lock is released: what they need is copied
 * into an outbox under the lock and delivered after. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef void (*ctx_cb)(void *ctx);
typedef void (*text_cb)(void *ctx, const char *text);
typedef void (*two_text_cb)(void *ctx, const char *who, const char *text);
typedef void (*four_text_cb)(void *ctx, const char *a, const char *b, const char *c, const char *d);
typedef void (*progress_cb)(void *ctx, const char *text, int step, int step_count);
typedef void (*typing_cb)(void *ctx, const char *who, int state);
typedef void (*blist_cb)(void *ctx, const char *name, const char *server_alias, const char *group,
	const char *status_message, intptr_t present, intptr_t idle, const void *icon_data, int icon_data_length);
typedef void (*emails_cb)(void *ctx, int count, int detailed, char **subjects, char **froms, char **tos, char **urls);
typedef void *(*action_cb)(const char *title, const char *primary, const char *secondary, unsigned default_action,
	void *user_data, intptr_t action_count, const char **actions, void **callbacks);
typedef void *(*file_cb)(const char *title, const char *filename, int savedialog, void *ok_cb, void *cancel_cb,
	void *user_data);
typedef void *(*input_cb)(const char *title, const char *primary, const char *secondary, const char *default_value,
	int multiline, int masked, const char *hint, const char *ok_text, void *ok_cb, const char *cancel_text,
	void *cancel_cb, void *user_data);

#define DELEGATE(name, type) \
	static type name; \
	void adapter_set_##name##_delegate(type f) { name = f; }
DELEGATE(account_request_add, four_text_cb)
DELEGATE(connection_connected, ctx_cb)
DELEGATE(im_received, two_text_cb)
DELEGATE(blist_updated, blist_cb)
DELEGATE(typing_notification, typing_cb)
DELEGATE(blist_finished_loading, ctx_cb)
DELEGATE(connection_report_disconnect, text_cb)
DELEGATE(connection_disconnected, ctx_cb)
DELEGATE(connection_progress, progress_cb)
DELEGATE(request_action, action_cb)
DELEGATE(request_file, file_cb)
DELEGATE(request_input, input_cb)
DELEGATE(add_buddy, text_cb)
DELEGATE(notify_email, four_text_cb)
DELEGATE(notify_emails, emails_cb)

typedef struct buddy { char *name, *group; struct buddy *next; } buddy;
typedef struct mail { char *from, *text; struct mail *next; } mail;

typedef struct user {
	char *protocol, *name, *status_message;
	int presence; /* the presence it set, shown while it is online */
	char *icon;
	int icon_length; /* -1: no icon */
	struct context *online;
	buddy *buddies;
	mail *kept; /* messages sent to it while it was offline, oldest first */
	struct user *next;
} user;

typedef struct context { user *user; char *password; } context;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static user *users;

static char *copy(const char *s) { return s ? strdup(s) : NULL; }

/* The user of that name on that protocol, made on first use; users live as long as the process. */
static user *find_user(const char *protocol, const char *name)
{
	user *u;
	for (u = users; u; u = u->next)
		if (!strcmp(u->protocol, protocol) && !strcmp(u->name, name))
			return u;
	u = calloc(1, sizeof *u);
	u->protocol = strdup(protocol);
	u->name = strdup(name);
	u->presence = 1;
	u->icon_length = -1;
	u->next = users;
	users = u;
	return u;
}

/* The user that name stands for on ctx's protocol; only under the lock. */
static user *peer(context *ctx, const char *name) { return find_user(ctx->user->protocol, name); }

static buddy **find_buddy(user *u, const char *name)
{
	buddy **b = &u->buddies;
	while (*b && strcmp((*b)->name, name))
		b = &(*b)->next;
	return b;
}

enum kind { CONNECTED, DISCONNECTED, FINISHED, ADD, BLIST, IM, TYPING, REQUEST_ADD, EMAILS };

typedef struct call {
	enum kind kind;
	context *ctx;
	char *s[4];
	int n; /* BLIST: the presence; TYPING: the state */
	char *icon; /* BLIST: the icon, icon_length -1 for none */
	int icon_length;
	mail *mails; /* EMAILS */
	struct call *next;
} call;

typedef struct { call *first, **last; } outbox;

static call *post(outbox *o, enum kind kind, context *ctx, const char *a, const char *b, const char *c, const char *d)
{
	call *x = calloc(1, sizeof *x);
	x->kind = kind;
	x->ctx = ctx;
	x->s[0] = copy(a);
	x->s[1] = copy(b);
	x->s[2] = copy(c);
	x->s[3] = copy(d);
	if (!o->last)
		o->last = &o->first;
	*o->last = x;
	o->last = &x->next;
	return x;
}

/* A buddy list update about u for the account ctx, which lists u in group. */
static void post_state(outbox *o, context *ctx, user *u, const char *group)
{
	call *x = post(o, BLIST, ctx, u->name, u->name, group, u->status_message);
	x->n = u->online ? u->presence : 0;
	x->icon_length = u->icon_length;
	if (u->icon_length >= 0) {
		x->icon = malloc(u->icon_length + 1);
		memcpy(x->icon, u->icon, u->icon_length);
	}
}

/* The same update for every online account that lists u. */
static void post_watchers(outbox *o, user *u)
{
	user *w;
	buddy *b;
	for (w = users; w; w = w->next)
		if (w->online && w != u && !strcmp(w->protocol, u->protocol) && (b = *find_buddy(w, u->name)))
			post_state(o, w->online, u, b->group);
}

static void free_mails(mail *m)
{
	mail *next;
	for (; m; m = next) {
		next = m->next;
		free(m->from);
		free(m->text);
		free(m);
	}
}

/* One message kept while offline comes as one mail notice, more as one notice of them all. */
static void deliver_mails(context *ctx, mail *mails)
{
	int count = 0, i = 0;
	mail *m;
	char **subjects, **froms, **tos, **urls;
	for (m = mails; m; m = m->next)
		count++;
	if (count == 1) {
		notify_email(ctx, mails->text, mails->from, ctx->user->name, "");
		return;
	}
	subjects = calloc(count + 1, sizeof *subjects);
	froms = calloc(count + 1, sizeof *froms);
	tos = calloc(count + 1, sizeof *tos);
	urls = calloc(count + 1, sizeof *urls);
	for (m = mails; m; m = m->next, i++) {
		subjects[i] = m->text;
		froms[i] = m->from;
		tos[i] = ctx->user->name;
		urls[i] = "";
	}
	notify_emails(ctx, count, 1, subjects, froms, tos, urls);
	free(subjects);
	free(froms);
	free(tos);
	free(urls);
}

static void deliver(outbox *o)
{
	call *x = o->first, *next;
	int i;
	for (; x; x = next) {
		switch (x->kind) {
		case CONNECTED: connection_connected(x->ctx); break;
		case DISCONNECTED: connection_disconnected(x->ctx); break;
		case FINISHED: blist_finished_loading(x->ctx); break;
		case ADD: add_buddy(x->ctx, x->s[0]); break;
		case BLIST:
			blist_updated(x->ctx, x->s[0], x->s[1], x->s[2], x->s[3], x->n, 0, x->icon, x->icon_length);
			break;
		case IM: im_received(x->ctx, x->s[0], x->s[1]); break;
		case TYPING: typing_notification(x->ctx, x->s[0], x->n); break;
		case REQUEST_ADD: account_request_add(x->ctx, x->s[0], x->s[1], x->s[2], x->s[3]); break;
		case EMAILS: deliver_mails(x->ctx, x->mails); break;
		}
		next = x->next;
		for (i = 0; i < 4; i++)
			free(x->s[i]);
		free(x->icon);
		free_mails(x->mails);
		free(x);
	}
}

int adapter_init(const char *path)
{
	struct stat st;
	return path && stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

context *adapter_context_new(const char *username, const char *password, const char *prpl)
{
	context *ctx = calloc(1, sizeof *ctx);
	pthread_mutex_lock(&lock);
	ctx->user = find_user(prpl, username);
	pthread_mutex_unlock(&lock);
	ctx->password = strdup(password);
	return ctx;
}

void adapter_context_destroy(context *ctx)
{
	pthread_mutex_lock(&lock);
	if (ctx->user->online == ctx)
		ctx->user->online = NULL;
	pthread_mutex_unlock(&lock);
	free(ctx->password);
	free(ctx);
}

static void sign_on(context *ctx)
{
	outbox o = { 0 };
	user *u = ctx->user;
	buddy *b;
	pthread_mutex_lock(&lock);
	u->online = ctx;
	post(&o, CONNECTED, ctx, NULL, NULL, NULL, NULL);
	for (b = u->buddies; b; b = b->next) {
		post(&o, ADD, ctx, b->name, NULL, NULL, NULL);
		post_state(&o, ctx, peer(ctx, b->name), b->group);
	}
	post(&o, FINISHED, ctx, NULL, NULL, NULL, NULL);
	if (u->kept) {
		post(&o, EMAILS, ctx, NULL, NULL, NULL, NULL)->mails = u->kept;
		u->kept = NULL;
	}
	post_watchers(&o, u);
	pthread_mutex_unlock(&lock);
	deliver(&o);
}

static void refuse(context *ctx, const char *reason)
{
	connection_report_disconnect(ctx, reason);
	connection_disconnected(ctx);
}

static void password_given(context *ctx, const char *password)
{
	if (!password || !*password) {
		refuse(ctx, "No password was given");
		return;
	}
	free(ctx->password);
	ctx->password = strdup(password);
	sign_on(ctx);
}

static void password_cancelled(context *ctx, const char *text)
{
	refuse(ctx, "The password request was cancelled");
}

void adapter_context_connect(context *ctx)
{
	static const char *steps[] = { "Connecting", "Authenticating", "Signing on" };
	char primary[300];
	int i;
	for (i = 0; i < 3; i++)
		connection_progress(ctx, steps[i], i + 1, 3);
	if (*ctx->password) {
		sign_on(ctx);
		return;
	}
	snprintf(primary, sizeof primary, "Enter the password for %s", ctx->user->name);
	request_input("Password", primary, NULL, "", 0, 1, "password", "OK", password_given, "Cancel",
		password_cancelled, ctx);
}

void adapter_context_disconnect(context *ctx)
{
	outbox o = { 0 };
	pthread_mutex_lock(&lock);
	post(&o, DISCONNECTED, ctx, NULL, NULL, NULL, NULL);
	if (ctx->user->online == ctx) {
		ctx->user->online = NULL;
		post_watchers(&o, ctx->user);
	}
	pthread_mutex_unlock(&lock);
	deliver(&o);
}

void adapter_context_send_im(context *ctx, const char *who, const char *msg)
{
	outbox o = { 0 };
	user *to;
	mail **last;
	pthread_mutex_lock(&lock);
	to = peer(ctx, who);
	if (to->online) {
		post(&o, IM, to->online, ctx->user->name, msg, NULL, NULL);
	} else {
		for (last = &to->kept; *last; last = &(*last)->next)
			;
		*last = calloc(1, sizeof **last);
		(*last)->from = strdup(ctx->user->name);
		(*last)->text = strdup(msg);
	}
	pthread_mutex_unlock(&lock);
	deliver(&o);
}

void adapter_context_send_typing_notification(context *ctx, const char *who, int state)
{
	outbox o = { 0 };
	user *to;
	pthread_mutex_lock(&lock);
	to = peer(ctx, who);
	if (to->online)
		post(&o, TYPING, to->online, ctx->user->name, NULL, NULL, NULL)->n = state ? 1 : 0;
	pthread_mutex_unlock(&lock);
	deliver(&o);
}

void adapter_context_send_local_presence(context *ctx, int status, const char *message)
{
	outbox o = { 0 };
	pthread_mutex_lock(&lock);
	ctx->user->presence = status;
	free(ctx->user->status_message);
	ctx->user->status_message = copy(message);
	post_watchers(&o, ctx->user);
	pthread_mutex_unlock(&lock);
	deliver(&o);
}

void adapter_context_add_buddy(context *ctx, const char *who, const char *group)
{
	outbox o = { 0 };
	user *u = ctx->user, *added;
	buddy **b;
	pthread_mutex_lock(&lock);
	added = peer(ctx, who);
	b = find_buddy(u, who);
	if (!*b) {
		*b = calloc(1, sizeof **b);
		(*b)->name = strdup(who);
	}
	free((*b)->group);
	(*b)->group = strdup(group);
	post(&o, ADD, ctx, who, NULL, NULL, NULL);
	post_state(&o, ctx, added, group);
	if (added->online && added != u)
		post(&o, REQUEST_ADD, added->online, u->name, who, u->name, NULL);
	pthread_mutex_unlock(&lock);
	deliver(&o);
}

void adapter_context_remove_buddy(context *ctx, const char *who)
{
	buddy **b, *gone;
	pthread_mutex_lock(&lock);
	b = find_buddy(ctx->user, who);
	if ((gone = *b)) {
		*b = gone->next;
		free(gone->name);
		free(gone->group);
		free(gone);
	}
	pthread_mutex_unlock(&lock);
}

/* The file's bytes, or NULL with *length -1 when it can't be read. */
static char *read_file(const char *path, int *length)
{
	FILE *f = fopen(path, "rb");
	char *data = NULL;
	long size;
	*length = -1;
	if (!f)
		return NULL;
	if (fseek(f, 0, SEEK_END) == 0 && (size = ftell(f)) >= 0 && fseek(f, 0, SEEK_SET) == 0) {
		data = malloc(size + 1);
		if (fread(data, 1, size, f) == (size_t)size)
			*length = (int)size;
		else {
			free(data);
			data = NULL;
		}
	}
	fclose(f);
	return data;
}

void adapter_context_set_buddy_icon(context *ctx, const char *path)
{
	outbox o = { 0 };
	int length;
	char *icon = read_file(path, &length);
	pthread_mutex_lock(&lock);
	free(ctx->user->icon);
	ctx->user->icon = icon;
	ctx->user->icon_length = length;
	post_watchers(&o, ctx->user);
	pthread_mutex_unlock(&lock);
	deliver(&o);
}

/* A file offered to another account: asked to accept, then where to save it. */
typedef struct transfer { char *path, *name; } transfer;

static void transfer_end(transfer *t, const char *ignored)
{
	free(t->path);
	free(t->name);
	free(t);
}

static void transfer_save(transfer *t, const char *filename)
{
	int length;
	char *data = read_file(t->path, &length);
	FILE *f;
	if (data && filename && (f = fopen(filename, "wb"))) {
		fwrite(data, 1, length, f);
		fclose(f);
	}
	free(data);
	transfer_end(t, NULL);
}

static void transfer_decline(transfer *t, int action)
{
	transfer_end(t, NULL);
}

static void transfer_accept(transfer *t, int action)
{
	request_file("Save the file as", t->name, 1, transfer_save, transfer_end, t);
}

void adapter_context_send_file(context *ctx, const char *who, const char *path)
{
	static const char *actions[] = { "Accept", "Cancel", NULL };
	static void *callbacks[] = { transfer_accept, transfer_decline, NULL };
	char primary[600];
	const char *name = strrchr(path, '/') ? strrchr(path, '/') + 1 : path;
	struct stat st;
	transfer *t;
	int online;
	pthread_mutex_lock(&lock);
	online = peer(ctx, who)->online != NULL;
	pthread_mutex_unlock(&lock);
	if (!online || stat(path, &st) != 0)
		return;
	t = calloc(1, sizeof *t);
	t->path = strdup(path);
	t->name = strdup(name);
	snprintf(primary, sizeof primary, "%s wants to send you %s (%lld bytes)", ctx->user->name, name, (long long)st.st_size);
	request_action("File transfer", primary, NULL, 0, t, 2, actions, callbacks);
}

void adapter_invoke_request_action_callback(void (*cb)(void *, int), void *data, int id) { cb(data, id); }
void adapter_invoke_request_file_callback(void (*cb)(void *, const char *), void *data, const char *filename) { cb(data, filename); }
void adapter_invoke_request_input_callback(void (*cb)(void *, const char *), void *data, const char *message) { cb(data, message); }
